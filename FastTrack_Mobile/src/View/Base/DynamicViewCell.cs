/*
 * Gives list cells a bindable row height and lets child views ask for their row to be reloaded.
 * CellHeight, default 50 and two-way bound, is copied to the cell's Height on each change.
 * TriggerReload passes the cell's BindingContext to the nearest enclosing DSListView.
 */
using CalneZa.View;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public class DynamicViewCell : ViewCell
    {
        public DynamicViewCell()
        {

        }

        public static readonly BindableProperty CellHeightProperty =
            BindableProperty.Create(nameof(CellHeight), typeof(int), typeof(DynamicViewCell), 50, BindingMode.TwoWay,
        null, CellHeightPropertyChanged);

        public int CellHeight
        {
            get { return (int)GetValue(CellHeightProperty); }
            set { SetValue(CellHeightProperty, value); }
        }

        private static void CellHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is int height && bindable is DynamicViewCell dynamicViewCell)
            {
                dynamicViewCell.Height = height;
            }
        }

        public void TriggerReload()
        {
            // Only the first DSListView ancestor is used. With none, nothing happens.
            for (Element parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is DSListView listView)
                {
                    listView.ReloadItem(BindingContext);
                    return;
                }
            }
        }
    }
}
