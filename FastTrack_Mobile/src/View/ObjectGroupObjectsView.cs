/*
 * List screen titled with the group's name; ObjectGroupObjectsViewModel loads the group's objects
 * and a home button sits on the left.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    /// <summary>
    /// The objects of one object group.
    /// </summary>
    public class ObjectGroupObjectsView : TextCellListView
    {
        public ObjectGroupObjectsView(FTApiObjectGroup group)
        {
            // The group must not be null, since its Name is read here.
            Title = group.Name;
            BindingContext = new ObjectGroupObjectsViewModel(group);
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
