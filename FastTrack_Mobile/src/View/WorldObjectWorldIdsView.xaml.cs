/*
 * Builds a page that shows a given world object's IDs under the title "Welt IDs", binding to a
 * view model made from that object and adding a home-image option item at the left.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorldObjectWorldIdsView : DSNavigationView
    {
        /// <summary>
        /// Only loads the XAML layout, leaving Title and BindingContext unset.
        /// </summary>
        public WorldObjectWorldIdsView()
        {
            InitializeComponent();
        }

        public WorldObjectWorldIdsView(FTApiWorldObject worldObject)
        {
            InitializeComponent();

            Title = "Welt IDs";

            BindingContext = new WorldObjectWorldIdsViewModel(worldObject);

            // Selected is given the value of NavigationService.Instance.Main once, when the page
            // is constructed.
            LeftAccessoryItem = new DSOptionItem()
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
