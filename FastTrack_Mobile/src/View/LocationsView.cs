/*
 * Locations list screen: its view model fills the rows, administrators also get a create option,
 * and a home button leads back to the main screen.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class LocationsView : TextCellListView
    {
        public LocationsView()
        {
            Title = "Locations";
            // Set before the admin option, because that option reads NewLocationCommand from this
            // context and would get null otherwise.
            BindingContext = new LocationsViewModel();
            // Only administrators may create a location.
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem { Title = "Location anlegen", Command = (BindingContext as LocationsViewModel)?.NewLocationCommand });
            }
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
