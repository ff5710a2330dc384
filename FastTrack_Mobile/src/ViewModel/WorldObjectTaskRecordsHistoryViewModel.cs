/*
 * Shows an object's task-record history. On each appearance it refetches the object by id and maps
 * each record to an entry with a formatted time and a place name. It then replaces the bound
 * collection in one step, and a tap on an entry navigates to that record's detail. Only the id is
 * kept from the object passed in, so each load reads fresh data from the server.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The task records of an object, newest first, each with the place it was recorded at.
    /// </summary>
    public class WorldObjectTaskRecordsHistoryViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// One record as the history shows it.
        /// </summary>
        public class HistoryEntry
        {
            /// <summary>
            /// The full record is kept so a tap can navigate with it.
            /// </summary>
            public FTApiTaskRecord Record { get; set; }
            public string Name { get; set; }
            public string Time { get; set; }
            public string User { get; set; }
            public string Location { get; set; }
            public string Text { get; set; }
        }

        private long ObjectId { get; set; }

        /// <summary>
        /// The collection is created once and only its contents are replaced, so the binding to it
        /// stays the same.
        /// </summary>
        public DSObservableRangeCollection<HistoryEntry> Items { get; set; } = new DSObservableRangeCollection<HistoryEntry>();

        public ICommand ItemSelectedCommand { get; set; }

        public WorldObjectTaskRecordsHistoryViewModel(FTApiWorldObject worldObject)
        {
            ObjectId = worldObject.InternalId;
            ItemSelectedCommand = new Command<HistoryEntry>(entry => NavigationService.Instance.ObjectTaskRecord(entry.Record));
        }

        public override void OnAppear()
        {
            base.OnAppear();

            // Not awaited, so the screen appears at once; the history reloads on every appearance.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Application.Current as App).ShowLoading();

            // The saved places name the positions.
            await GlobalRecordService.Instance.UpdateLocationList();
            var worldObject = await FTApiService.Instance.ObjectInfo(ObjectId);

            // A failed load keeps the entries shown.
            if (worldObject?.TaskRecords != null)
            {
                // The entries keep the order of the records as received, since nothing is sorted
                // here. Place names come from the location list updated above, which is why that
                // update comes first.
                Items.ReplaceRange(worldObject.TaskRecords.Select(x => new HistoryEntry
                {
                    Record = x,
                    Name = x.TaskName,
                    Time = WorldObjectTaskRecordViewModel.FormatTime(x.Time),
                    User = x.UserName,
                    Location = GlobalRecordService.Instance.LocationNameForLatLong(x.Latitude, x.Longitude),
                    Text = x.Text
                }));
            }

            await (Application.Current as App).HideLoading();
        }
    }
}
