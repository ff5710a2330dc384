/*
 * Fetches all user groups into list rows that show name and description, and opens a group's
 * screen on a tap. A new group is created from a prompted name and the list is reloaded
 * afterwards. Both the reload and the creation wrap their server call in the app's loading
 * indicator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Lists all user groups (name, description); a tap opens the group, NewUserGroupCommand
    /// creates one by prompt.
    /// </summary>
    public class UserGroupsViewModel : ListViewModel
    {
        public IDSAsyncCommand NewUserGroupCommand { get; set; }

        public UserGroupsViewModel()
        {
            NewUserGroupCommand = new DSAsyncCommand(NewUserGroup);
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            var items = new List<TextItemViewModel>();
            var groups = await FTApiService.Instance.UserGroupList();
            // On a failed fetch the alert is shown and an empty row list is returned.
            if (groups == null)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
            else
            {
                foreach (var group in groups)
                {
                    // Title and subtitle are computed from the row's value each time, and a value
                    // that is not a group gives null text.
                    items.Add(new TextItemViewModel(group)
                    {
                        TitleFunc = (val) => (val as FTApiUserGroup)?.Name,
                        SubtitleFunc = (val) => (val as FTApiUserGroup)?.Description
                    });
                }
            }

            await (Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // The cast relies on OnReload building rows only from FTApiUserGroup values.
            NavigationService.Instance.UserGroup((item.Value as FTApiUserGroup).GroupId);
        }

        private async Task NewUserGroup()
        {
            // A cancelled or blank name stops here; a taken name is refused by the server.
            var name = await UsersViewModel.Ask("Namen eingeben", "Nutzergruppe anlegen");
            if (name == null)
                return;

            await (Application.Current as App).ShowLoading();

            var group = await FTApiService.Instance.UserGroupNew(name);

            // The indicator is hidden before the branch, so it goes away on success and failure
            // alike.
            await (Application.Current as App).HideLoading();

            if (group != null)
            {
                UserDialogs.Instance.Alert("Die Nutzergruppe wurde erfolgreich angelegt", group.Name);
                // The list is reloaded only after a successful creation, so the new group appears
                // in it.
                ReloadData();
            }
            else
                UsersViewModel.AlertLastError();
        }
    }
}
