using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// An image button that dims while it is pressed.
	/// </summary>
	public class DSImageButton : ImageButton
	{
		public DSImageButton()
		{
			Pressed += (sender, e) => Opacity = 0.5;
			Released += (sender, e) => Opacity = 1;
		}
	}
}
