/*
 * Builds a History tab view for one world object, handing the same object to a task-record view
 * and an activity-record view that become its tab items.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class WorldObjectHistoryView : DSTabView
    {
        public WorldObjectHistoryView(FTApiWorldObject worldObject)
        {
            Title = "History";

            // TaskRecord History Views
            var taskRecordHistoryView = new WorldObjectTaskRecordsHistoryView(worldObject);
            var activityRecordHistoryView = new WorldObjectActivityRecordsHistoryView(worldObject);
            this.SetItems(taskRecordHistoryView, activityRecordHistoryView);

           // The left accessory shows the home image and takes its Selected value from the shared
           // NavigationService instance.
           LeftAccessoryItem = new DSOptionItem()
           {
                Image = "home", Selected = NavigationService.Instance.Main
           };
        }
    }
}
