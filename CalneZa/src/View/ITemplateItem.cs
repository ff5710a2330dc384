/*
 * Base contract for items that pick their template by name.
 */
namespace CalneZa.View
{
	public interface ITemplateItem
	{
		string TemplateName { get; }
	}
}
