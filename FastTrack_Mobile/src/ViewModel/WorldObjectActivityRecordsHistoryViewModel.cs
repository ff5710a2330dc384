/*
 * Shows an object's activity records split into an open group and a finished group. OnAppear
 * starts ReloadData without awaiting it. ReloadData refetches the object by id, replaces Items
 * with up to two named sections and then raises a change for every property.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using CalneZa.Model;
using Xamarin.Forms;
using System.Linq;

namespace FastTrack_Mobile.ViewModel
{
    public class WorldObjectActivityRecordsHistoryViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Each section is itself the list of its records, with Name holding the section title.
        /// </summary>
        public class ActivitySection : List<FTApiActivityRecord>
        {
            public string Name { get; set; }

            public ActivitySection(IEnumerable<FTApiActivityRecord> items) : base(items)
            {
            }
        }

        private long ObjectId { get; set; }

        private FTApiWorldObject WorldObject { get; set; }

        public DSObservableRangeCollection<ActivitySection> Items { get; set; } = new DSObservableRangeCollection<ActivitySection>();

        public ICommand ItemSelectedCommand { get; set; }
        public ICommand TaskRecordSelectedCommand { get; set; }

        public WorldObjectActivityRecordsHistoryViewModel(FTApiWorldObject worldObject)
        {
            // Only the id is used for fetching; the passed object is kept until the first reload
            // replaces it.
            this.ObjectId = worldObject.InternalId;
            this.WorldObject = worldObject;

            this.ItemSelectedCommand = new Command<FTApiActivityRecord>(ItemSelected);
            this.TaskRecordSelectedCommand = new Command<FTApiTaskRecord>(TaskRecordSelected);
        }

        public override void OnAppear()
        {
            base.OnAppear();

            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            // The fetch result replaces WorldObject even when it is null; Items then keeps
            // whatever it held before.
            WorldObject = await FTApiService.Instance.ObjectInfo(this.ObjectId);

            if (WorldObject?.ActivityRecords != null)
            {
                var sections = new List<ActivitySection>();

                var activityRecords = WorldObject.ActivityRecords.Where((x) => !x.Finished);
                // Empty groups are left out. An object with only finished records yields just one
                // section, and one with no records replaces Items with an empty list.
                if (activityRecords.Count() > 0)
                    sections.Add(new ActivitySection(activityRecords) { Name = "Offene Activities" });

                var historyActivityRecords = WorldObject.ActivityRecords.Where((x) => x.Finished);
                if (historyActivityRecords.Count() > 0)
                    sections.Add(new ActivitySection(historyActivityRecords) { Name = "Beendete Activities" });

                // The whole section list is swapped in one call, so the old sections are dropped.
                Items.ReplaceRange(sections);
            }

            await (Xamarin.Forms.Application.Current as App).HideLoading();

            // A null property name signals that every property may have changed.
            OnPropertyChanged(null);
        }

        private void TaskRecordSelected(FTApiTaskRecord taskRecord)
        {
            // A task record is passed straight to navigation, which opens its detail page.
            NavigationService.Instance.ObjectTaskRecord(taskRecord);
        }

        private void ItemSelected(FTApiActivityRecord activityRecord)
        {
        }
    }
}
