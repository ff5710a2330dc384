/*
 * Loads every object of one group page by page from the API behind a loading indicator and shows
 * each one with its name and its type's name. A tap opens the object by its internal ID. A failed
 * request shows an alert and keeps the objects loaded so far.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Lists the objects of one object group, name with type below; a tap opens the object.
    /// </summary>
    public class ObjectGroupObjectsViewModel : ListViewModel
    {
        /// <summary>
        /// How many objects one request asks for; the pages are loaded until all are there.
        /// </summary>
        public const int PageSize = 50;

        /// <summary>
        /// Stored on construction and used as the key of every page request.
        /// </summary>
        private long GroupId { get; set; }

        public ObjectGroupObjectsViewModel(FTApiObjectGroup group)
        {
            GroupId = group.GroupId;
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            List<TextItemViewModel> items = new List<TextItemViewModel>();

            // The offset is the number of items already loaded; for example, with ObjectCount 120
            // the requests start at 0, 50 and 100, and after the third the count is 120, not less,
            // so the loop stops.
            FTApiObjectGroup page;
            do
            {
                page = await FTApiService.Instance.ObjectGroupInfo(GroupId, items.Count, PageSize);
                // Break skips the loop condition, which would read page.Objects on a null page;
                // control goes straight to HideLoading.
                if (page == null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                    break;
                }
                foreach (FTApiWorldObjectChild worldObject in page.Objects)
                {
                    items.Add(new TextItemViewModel(worldObject)
                    {
                        TitleFunc = (val) => (val as FTApiWorldObjectChild)?.Name,
                        SubtitleFunc = (val) => (val as FTApiWorldObjectChild)?.Type?.Name,
                    });
                }
            }
            while (page.Objects.Count > 0 && items.Count < page.ObjectCount);

            await (Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            // The object is opened by its InternalId, not by its world ID.
            NavigationService.Instance.Object((item.Value as FTApiWorldObjectChild).InternalId);
        }
    }
}
