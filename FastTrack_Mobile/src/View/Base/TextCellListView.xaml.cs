/*
 * Code-behind for a XAML view whose constructor only builds the layout declared in markup.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.Converter;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public partial class TextCellListView : DSNavigationView
    {
        public TextCellListView()
        {
            // Elements named in the paired XAML are only usable after this call.
            InitializeComponent();
        }
    }

}
