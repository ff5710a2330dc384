/*
 * Data group item that names its template; a null Height gives no value.
 */
namespace CalneZa.View
{
	public interface IDataGroupItem : ITemplateItem
	{
		double? Height { get; }
	}
}
