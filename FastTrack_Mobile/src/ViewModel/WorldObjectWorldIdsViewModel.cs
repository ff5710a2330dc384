/*
 * Manages an object's world ids. Each refresh refetches the object and lists its ids with their
 * descriptions as rows that offer options. A removal asks twice before calling the server. An
 * addition reads an id through the scan dialog, prompts for a description, and then sends both.
 * After each change, whether it succeeded or not, the list is reloaded so it shows the server's
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The world ids of an object: listed with their descriptions, added by scan, NFC tag or typed
    /// value, removed through the row options.
    /// </summary>
    public class WorldObjectWorldIdsViewModel : ListViewModel
    {
        private long ObjectId { get; set; }

        public ICommand NewWorldIdCommand { get; set; }

        public WorldObjectWorldIdsViewModel(FTApiWorldObject worldObject)
        {
            ObjectId = worldObject.InternalId;
            NewWorldIdCommand = new DSAsyncCommand(NewWorldId);
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();
            // The object is refetched by id on every refresh; each row is marked as having
            // options, which the removal below handles.
            var worldObject = await FTApiService.Instance.ObjectInfo(ObjectId);
            await (Application.Current as App).HideLoading();

            // A failed load shows an empty list.
            return (worldObject?.WorldIds ?? new FTApiWorldId[0]).Select(x => new TextItemViewModel(x)
            {
                TitleFunc = (val) => (val as FTApiWorldId)?.WorldId,
                SubtitleFunc = (val) => (val as FTApiWorldId)?.Description,
                HasOptions = true
            }).ToList();
        }

        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemOptionsAsync(item);

            // The cast relies on every row coming from OnReload, where each value is an
            // FTApiWorldId.
            var worldId = (item.Value as FTApiWorldId).WorldId;
            var remove = "Welt ID entfernen";
            // The first dialog is titled with the id; any answer other than the removal text, such
            // as cancel, ends here without a server call.
            if (await DSAlertView.ShowActionAlertAsync(worldId, "Abbrechen", null, remove) != remove)
                return;
            // The second dialog repeats the action as its confirm button.
            if (await DSAlertView.ShowActionAlertAsync("Fortfahren?", "Abbrechen", remove, null) != remove)
                return;

            await (Application.Current as App).ShowLoading();
            var result = await FTApiService.Instance.ObjectRemoveWorldId(ObjectId, worldId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
            // Anything other than true, including null, shows the error; the reload below still
            // runs.
            if (result != true)
                WorldObjectViewModel.ShowError();
            await (Application.Current as App).HideLoading();

            await ReloadDataAsync();
        }

        private async Task NewWorldId()
        {
            var worldId = await ScanDialog.AskWorldIdAsync();
            if (worldId == null)
                return;

            // The prompt may be confirmed empty, and the empty text is then sent as the
            // description; only cancelling stops the addition.
            var description = await UserDialogs.Instance.PromptAsync(new PromptConfig { InputType = InputType.Name, OkText = "OK", CancelText = "Abbrechen", Title = "Beschreibung eingeben" });
            if (!description.Ok)
                return;

            await (Application.Current as App).ShowLoading();
            // The device's current position goes along with the change, as it does for the
            // removal.
            var result = await FTApiService.Instance.ObjectAddWorldId(ObjectId, worldId, description.Text, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
            if (result != true)
                WorldObjectViewModel.ShowError();
            await (Application.Current as App).HideLoading();

            // The list is reloaded even after a failure, so it shows the ids the server actually
            // holds.
            await ReloadDataAsync();
        }
    }
}
