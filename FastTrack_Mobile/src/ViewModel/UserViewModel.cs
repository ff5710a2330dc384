/*
 * Shows one user's details, loaded by id, and lets the operator change them through dialog-driven
 * commands. OnAppear starts ReloadData without awaiting it. ReloadData refetches UserInfo and
 * raises change notifications for the five display properties, which compute their text from
 * UserInfo and fall back to "" while it is null. Each edit handler asks through a dialog and wraps
 * the service call in ShowLoading and HideLoading. It alerts on any result other than true, and
 * the name, group, type and assignment handlers then reload so the page shows the server state.
 * Password reset and delete do not reload, and delete leaves the page afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using CalneZa.Model;
using CalneZa.View;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class UserViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Server id of the displayed user, fixed at construction and passed to every service call
        /// below.
        /// </summary>
        private long UserId { get; set; }

        /// <summary>
        /// Most recent fetch result: null before the first load completes or after a failed fetch,
        /// and every display property then yields "".
        /// </summary>
        private FTApiUserInfo UserInfo { get; set; }

        public ICommand FullNameCommand { get; set; }
        public ICommand GroupCommand { get; set; }
        public ICommand TypeCommand { get; set; }
        public ICommand AssignmentCommand { get; set; }
        public ICommand PasswordCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        public string Name { get { return UserInfo != null ? UserInfo?.Name : ""; } }

        public string FullName { get { return UserInfo != null ? UserInfo?.FullName : ""; } }

        /// <summary>
        /// Any type code other than TYPE_ADMIN is shown as "Benutzer", so an unknown code looks
        /// like a normal user.
        /// </summary>
        public string Type { get { return UserInfo != null ? (UserInfo?.Type == FTApiUserInfo.TYPE_ADMIN ? "Admin" : "Benutzer") : ""; } }

        /// <summary>
        /// Unlike the others, this yields null rather than "" when a loaded user has no group.
        /// </summary>
        public string Group { get { return UserInfo != null ? UserInfo?.Group?.Name : ""; } }

        /// <summary>
        /// A null ObjectAssignmentEnabled is treated as false and shown as "Nicht berechtigt".
        /// </summary>
        public string Assignment { get { return UserInfo != null ? ((UserInfo?.ObjectAssignmentEnabled ?? false ) ? "Berechtigt" : "Nicht berechtigt") : ""; } }
        
        /// <summary>
        /// Only wires the commands; no data is fetched until OnAppear runs.
        /// </summary>
        public UserViewModel(long id)
        {
            this.UserId = id;
            this.FullNameCommand = new DSAsyncCommand(() => { return FullNameTapped(); });
            this.GroupCommand = new DSAsyncCommand(() => { return GroupTapped(); });
            this.TypeCommand = new DSAsyncCommand(() => { return TypeTapped(); });
            this.AssignmentCommand = new DSAsyncCommand(() => { return AssignmentTapped(); });
            this.PasswordCommand = new DSAsyncCommand(() => { return PasswordTapped(); });
            this.DeleteCommand = new DSAsyncCommand(() => { return DeleteTapped(); });
        }

        public override void OnAppear()
        {
            base.OnAppear();

            // Not awaited, so OnAppear returns at once; every appearance, including a return from
            // a pushed page, refetches the user.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        /// <summary>
        /// The display properties have no setters, so after UserInfo is replaced each name is
        /// raised explicitly; a new display property must be added to this list or bindings keep
        /// the old text.
        /// </summary>
        private async Task ReloadData()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            UserInfo = await FTApiService.Instance.UserInfo(this.UserId);

            // A null result still falls through to the notifications, which then clear every field
            // to "" or null.
            if (UserInfo == null)
                UserDialogs.Instance.Alert("Beim Abrufen der Nutzerdaten ist ein Fehler aufgetreten");

            OnPropertyChanged("Name");
            OnPropertyChanged("FullName");
            OnPropertyChanged("Type");
            OnPropertyChanged("Group");
            OnPropertyChanged("Assignment");

            await (Xamarin.Forms.Application.Current as App).HideLoading();
        }

        private async Task FullNameTapped()
        {
            // The prompt is prefilled with the current full name; cancel or null text returns
            // before any server call, but an empty string is sent as the new name.
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig { Title = "Name eingeben", Text = FullName ?? "", CancelText = "Abbrechen", InputType = InputType.Name });
            if (!result.Ok || result.Text == null)
                return;

            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            bool? taskResult = await FTApiService.Instance.UserUpdate(UserId, result.Text);
            if (taskResult != true)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Xamarin.Forms.Application.Current as App).HideLoading();

            // Reloads whether the update succeeded or not, so the field shows what the server
            // actually holds.
            await ReloadData();
        }

        /// <summary>
        /// The loader is hidden before the group sheet is shown so it does not sit over the choice.
        /// </summary>
        private async Task GroupTapped()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            var userGroups = await FTApiService.Instance.UserGroupList();

            if (userGroups == null)
                UserDialogs.Instance.Alert("Beim Abrufen der Nutzerdaten ist ein Fehler aufgetreten");
            else if (userGroups.Count == 0)
                UserDialogs.Instance.Alert("Bitte legen Sie zunächst eine Nutzergruppe an");

            await (Xamarin.Forms.Application.Current as App).HideLoading();

            if (userGroups?.Count > 0)
            {
                var groupNames = userGroups.Select((userGroup) => { return userGroup.Name; }).ToArray();
                var groupName = await DSAlertView.ShowActionAlertAsync("Nutzergruppe auswählen", "Abbrechen", null, groupNames);
                // The chosen label is matched back by name, so with two groups of the same name
                // the first one in the list is used; a cancel result matches no name and nothing
                // is sent.
                var selectedGroup = userGroups.Where((userGroup) => { return userGroup.Name.Equals(groupName); }).FirstOrDefault();
                if (selectedGroup != null)
                {
                    await (Xamarin.Forms.Application.Current as App).ShowLoading();

                    bool? result = await FTApiService.Instance.UserGroupAddUser(UserId, selectedGroup.GroupId);
                    if (result != true)
                        UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                    await (Xamarin.Forms.Application.Current as App).HideLoading();
                }
            }

            // Runs on every path, including a failed list, an empty list or a cancelled choice.
            await ReloadData();
        }

        private async Task TypeTapped()
        {
            var choices = new string[]
            {
                "Admin",
                "Benutzer",
            };
            var result = await DSAlertView.ShowActionAlertAsync("Nutzertyp auswählen", "Abbrechen", null, choices);

            // The service is called only when the choice differs from the current type. For
            // example, a TYPE_ADMIN user picked as "Benutzer" fails this test, passes the next one
            // and calls DownrankUser. Picking the type the user already has makes no call and no
            // reload.
            if (result.Equals("Admin") && UserInfo?.Type != FTApiUserInfo.TYPE_ADMIN)
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? taskResult = await FTApiService.Instance.UprankUser(UserId);
                if (taskResult != true)
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                await ReloadData();
            }
            else if (result.Equals("Benutzer") && UserInfo?.Type != FTApiUserInfo.TYPE_USER)
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? taskResult = await FTApiService.Instance.DownrankUser(UserId);
                if (taskResult != true)
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                await ReloadData();
            }
        }

        private async Task AssignmentTapped()
        {
            var choices = new string[]
            {
                "Berechtigt",
                "Nicht berechtigt",
            };
            var result = await DSAlertView.ShowActionAlertAsync("Berechtigung zur Objektzuordnung", "Abbrechen", null, choices);

            // Unlike the type handler, the current state is not compared here, so picking the
            // state the user already has still calls the service and reloads.
            if (result.Equals("Berechtigt"))
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? taskResult = await FTApiService.Instance.EnableObjectAssignmentForUser(UserId);
                if (taskResult != true)
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                await ReloadData();
            }
            else if (result.Equals("Nicht berechtigt"))
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? taskResult = await FTApiService.Instance.DisableObjectAssignmentForUser(UserId);
                if (taskResult != true)
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                await ReloadData();
            }
        }

        private async Task PasswordTapped()
        {
            var values = new string[]
            {
                "Passwort zurücksetzen"
            };
            var result = await DSAlertView.ShowActionAlertAsync("Fortfahren?", "Abbrechen", null, values);

            // Only the single listed option proceeds; any other result, such as the cancel button,
            // falls through without a call.
            if (values.Contains(result))
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? taskResult = await FTApiService.Instance.ResetUserPassword(UserId);
                // Success gets its own confirmation alert, and nothing displayed changes, so no
                // reload follows.
                if (taskResult == true)
                    UserDialogs.Instance.Alert("Das Passwort wurde auf den Standardwert zurückgesetzt");
                else
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Xamarin.Forms.Application.Current as App).HideLoading();
            }
        }

        private async Task DeleteTapped()
        {
            // The signed-in user from App is compared by id, and deleting oneself is refused
            // before any dialog is shown.
            if (UserId == ((App)Xamarin.Forms.Application.Current).CurrentUser.UserId)
            {
                UserDialogs.Instance.Alert("Sie können sich nicht selbst löschen");
            }
            else
            {
                var values = new string[]
                {
                    "Benutzer löschen"
                };
                var result = await DSAlertView.ShowActionAlertAsync("Fortfahren?", "Abbrechen", null, values);

                if (values.Contains(result))
                {
                    await (Xamarin.Forms.Application.Current as App).ShowLoading();

                    bool? taskResult = await FTApiService.Instance.DeleteUser(UserId);
                    if (taskResult == true)
                        UserDialogs.Instance.Alert("Der Benutzer wurde gelöscht");
                    else
                        UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                    await (Xamarin.Forms.Application.Current as App).HideLoading();

                    // Leaves the page after the attempt whatever its outcome.
                    NavigationService.Instance.Pop();
                }
            }
        }
    }
}
