/*
 * Code-behind for the compiled XAML screen that creates a location. It binds a new
 * LocationNewViewModel and puts a home button on the left.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationNewView : DSNavigationView
    {
        public LocationNewView()
        {
            InitializeComponent();
            BindingContext = new LocationNewViewModel();
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
