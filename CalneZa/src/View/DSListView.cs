using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// A ListView that runs ItemClickCommand with the tapped item instead of keeping a selection.
	/// </summary>
	public class DSListView : ListView
	{
		public static readonly BindableProperty ItemClickCommandProperty = BindableProperty.Create(
			nameof(ItemClickCommand), typeof(ICommand), typeof(DSListView), null);

		public DSListView() : base(ListViewCachingStrategy.RetainElement)
		{
			ItemTapped += DSListView_ItemTapped;
		}

		public ICommand ItemClickCommand
		{
			get { return (ICommand)GetValue(ItemClickCommandProperty); }
			set { SetValue(ItemClickCommandProperty, value); }
		}

		private void DSListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			SelectedItem = null;
			if (ItemClickCommand?.CanExecute(e.Item) == true)
				ItemClickCommand.Execute(e.Item);
		}

		/// <summary>
		/// Lets the row showing the item measure itself again, after its content changed size.
		/// </summary>
		public void ReloadItem(object item)
		{
			var cell = TemplatedItems.FirstOrDefault(x => x.BindingContext == item);
			cell?.ForceUpdateSize();
		}
	}
}
