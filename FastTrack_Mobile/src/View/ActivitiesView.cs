/*
 * Activities list screen built on TextCellListView. Its view model supplies the rows,
 * administrators get an extra option to create an activity, and a home button sits on the left.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class ActivitiesView : TextCellListView
    {
        public ActivitiesView()
        {
            Title = "Activities";
            // Bound before the admin option, which reads its command from this context.
            BindingContext = new ActivitiesViewModel();
            // CurrentUser may be null, and the null-conditional then makes the comparison false,
            // so no admin option is added.
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem { Title = "Activity anlegen", Command = (BindingContext as ActivitiesViewModel)?.NewActivityCommand });
            }
            // The home image on the left runs NavigationService.Instance.Main when chosen.
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
