/*
 * Builds a list page of task records for one world object, with the object passed to a view model
 * as binding context and a left accessory item showing a home image.
 */
using Xamarin.Forms;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.View
{
    public class WorldObjectTaskRecordsView : TextCellListView
    {
        public WorldObjectTaskRecordsView(FTApiWorldObject worldObject)
        {
            this.Title = "Datensätze";
            // Each page instance gets its own view model, built from the world object passed to
            // the constructor.
            this.BindingContext = new WorldObjectTaskRecordsViewModel(worldObject);
            this.LeftAccessoryItem = new DSOptionItem()
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main,
            };
        }
    }
}
