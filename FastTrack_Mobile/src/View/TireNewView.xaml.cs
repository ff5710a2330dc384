/*
 * Builds the new-tire page from its compiled XAML and puts a "home" image item on the left of its
 * navigation bar, with Selected taken from NavigationService.Instance.Main.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalneZa.View;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TireNewView : CalneZa.View.DSNavigationView
    {
        public TireNewView()
        {
            
            // Runs before the accessory item is assigned, so any value the XAML sets for it is
            // overwritten.
            InitializeComponent();

            // Main is read once, when the page is constructed.
            this.LeftAccessoryItem = new DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }


}
