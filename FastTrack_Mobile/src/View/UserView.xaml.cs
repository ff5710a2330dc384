/*
 * Code-behind for a XAML page that binds a view model built from the given id and adds a
 * home-image accessory button.
 */
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public partial class UserView
    {
        public UserView(long id)
        {
            // Loads the XAML-defined controls first, so their bindings pick up the context
            // assigned next.
            InitializeComponent();

            BindingContext = new UserViewModel(id);

            // home as accessory button
            LeftAccessoryItem = new CalneZa.View.DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
