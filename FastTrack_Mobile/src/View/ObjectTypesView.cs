/*
 * Shows the object type list bound to a newly created view model, with a home button leading back
 * to the main screen.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class ObjectTypesView : TextCellListView
    {
        public ObjectTypesView()
        {
            Title = "Objekttypen";
            BindingContext = new ObjectTypesViewModel();
            // With no current user, the null-conditional gives null, which never equals the admin
            // type, so no option is added.
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem { Title = "Objekttyp anlegen", Command = (BindingContext as ObjectTypesViewModel)?.NewObjectTypeCommand });
            }
            LeftAccessoryItem = new DSOptionItem() { Image = ImageSource.FromFile("home"), Selected = () => NavigationService.Instance.Main() };

        }
    }
}
