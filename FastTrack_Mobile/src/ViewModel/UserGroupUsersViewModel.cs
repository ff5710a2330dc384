/*
 * Shows the members of one user group and lets users be put into it. Each reload fetches the group
 * from the server and turns its users into rows through UsersViewModel.UserItems. AddUser offers
 * every user outside the group, sends the chosen one to the server and reloads whether or not that
 * call succeeded. NewUserCommand hands creation to UsersViewModel.NewUser with this group's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The users of one user group; a tap opens the user. Users are added from the existing ones
    /// or created directly in the group.
    /// </summary>
    public class UserGroupUsersViewModel : ListViewModel
    {
        private FTApiUserGroup UserGroup { get; set; }

        public IDSAsyncCommand AddUserCommand { get; set; }
        public IDSAsyncCommand NewUserCommand { get; set; }

        public UserGroupUsersViewModel(FTApiUserGroup userGroup)
        {
            UserGroup = userGroup;
            AddUserCommand = new DSAsyncCommand(AddUser);
            NewUserCommand = new DSAsyncCommand(async () =>
            {
                // A null answer from NewUser means nothing was created, so the list is not
                // reloaded.
                if (await UsersViewModel.NewUser(UserGroup.GroupId) != null)
                    ReloadData();
            });
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            // The group is fetched again, so users added elsewhere show up.
            var group = await FTApiService.Instance.UserGroupInfo(UserGroup.GroupId);
            // A failed fetch only alerts; the rows are then built from null users.
            if (group == null)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Application.Current as App).HideLoading();

            return UsersViewModel.UserItems(group?.Users);
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            NavigationService.Instance.User((item.Value as FTApiUserInfo).UserId);
        }

        /// <summary>
        /// Offers the users that are not in this group; the chosen one is moved into it.
        /// </summary>
        private async Task AddUser()
        {
            await (Application.Current as App).ShowLoading();

            // Users without a group are offered too, since their null group id differs from this
            // group's id.
            var users = (await FTApiService.Instance.UserList())?.Where(x => x.Group?.GroupId != UserGroup.GroupId).ToList();
            if (users == null)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
            else if (users.Count == 0)
                UserDialogs.Instance.Alert("Alle Benutzer gehören bereits zu dieser Nutzergruppe");

            await (Application.Current as App).HideLoading();

            // The null check covers both cases alerted above, a failed load and an empty list, so
            // neither shows the picker.
            if (users?.Count > 0)
            {
                // Users who share a name resolve to the first one in the list.
                var name = await DSAlertView.ShowActionAlertAsync("Benutzer auswählen", "Abbrechen", null, users.Select(x => x.Name).ToArray());
                // Cancel matches no user, so nothing is sent.
                var user = users.FirstOrDefault(x => x.Name.Equals(name));
                if (user != null)
                {
                    await (Application.Current as App).ShowLoading();

                    bool? result = await FTApiService.Instance.UserGroupAddUser(user.UserId, UserGroup.GroupId);
                    if (result != true)
                        UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                    await (Application.Current as App).HideLoading();

                    // The reload also runs after a failed add, so the list matches the server.
                    ReloadData();
                }
            }
        }
    }
}
