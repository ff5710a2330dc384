/*
 * Code-behind for a XAML-compiled page derived from DSNavigationView that builds its XAML-declared
 * layout in the constructor.
 */
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Model.Converter;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedTextCellListView : DSNavigationView
    {
        public GroupedTextCellListView()
        {
            // Named XAML elements stay null until this call, so any setup that uses them must come
            // after it.
            InitializeComponent();
        }
    }
}
