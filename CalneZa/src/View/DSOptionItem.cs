using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// An entry of a navigation view's header: its left item or one of its options. Choosing it
	/// runs Selected and then Command.
	/// </summary>
	public class DSOptionItem
	{
		public string Title { get; set; }
		public ImageSource Image { get; set; }
		public ICommand Command { get; set; }
		public Action Selected { get; set; }

		internal void Choose()
		{
			Selected?.Invoke();
			if (Command?.CanExecute(null) == true)
				Command.Execute(null);
		}
	}
}
