/*
 * Refetches the object by id on every list refresh and turns its task records into rows. Each row
 * has the task name as title and the time and user as subtitle, and a tap opens the record's
 * detail screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The task records of an object as a list; a tap opens the record.
    /// </summary>
    public class WorldObjectTaskRecordsViewModel : ListViewModel
    {
        private long ObjectId { get; set; }

        public WorldObjectTaskRecordsViewModel(FTApiWorldObject worldObject)
        {
            ObjectId = worldObject.InternalId;
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();
            // Only the id is kept, so every refresh fetches the object again. A subtitle joins the
            // formatted time and the user name with " - ", and a value that is not a record gives
            // null.
            var worldObject = await FTApiService.Instance.ObjectInfo(ObjectId);
            await (Application.Current as App).HideLoading();

            // A failed load shows an empty list.
            return (worldObject?.TaskRecords ?? new FTApiTaskRecord[0]).Select(x => new TextItemViewModel(x)
            {
                TitleFunc = (val) => (val as FTApiTaskRecord)?.TaskName,
                SubtitleFunc = (val) => val is FTApiTaskRecord record ? WorldObjectTaskRecordViewModel.FormatTime(record.Time) + " - " + record.UserName : null
            }).ToList();
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // Every row built above holds an FTApiTaskRecord, so the cast yields the record.
            NavigationService.Instance.ObjectTaskRecord(item.Value as FTApiTaskRecord);
        }
    }
}
