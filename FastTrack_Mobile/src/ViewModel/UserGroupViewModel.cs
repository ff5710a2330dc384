using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Detail screen of one user group: its name, buttons to its users and its task
    /// authorizations, its description (editable, saved on demand) and its deletion.
    /// </summary>
    public class UserGroupViewModel : DSNavigationViewModel
    {
        private long GroupId { get; set; }

        private FTApiUserGroup UserGroup { get; set; }

        public ICommand UsersCommand { get; set; }
        public ICommand AuthorizationsCommand { get; set; }
        public ICommand UpdateDescriptionCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Like the other display texts, empty until the group has loaded.
        /// </summary>
        public string Name => UserGroup?.Name ?? "";

        /// <summary>
        /// The text of the users button, e.g. "3 Benutzer".
        /// </summary>
        public string Users => UserGroup != null ? $"{UserGroup.Users?.Count ?? 0} Benutzer" : "";

        /// <summary>
        /// The text of the authorizations button: the number of tasks the group holds any right on.
        /// </summary>
        public string Authorizations => UserGroup != null ? $"{UserGroup.Authorizations?.Select(x => x.Task?.TaskId).Distinct().Count() ?? 0} Aufgaben" : "";

        private string localDescription = "";
        /// <summary>
        /// The description as edited on the screen; it is saved by UpdateDescriptionCommand.
        /// </summary>
        public string LocalDescription
        {
            get { return localDescription; }
            set
            {
                localDescription = value;
                OnPropertyChanged(nameof(LocalDescription));
                OnPropertyChanged(nameof(DescriptionChanged));
            }
        }

        /// <summary>
        /// True while the edited description differs from the stored one.
        /// </summary>
        public bool DescriptionChanged => UserGroup != null && (LocalDescription ?? "") != (UserGroup.Description ?? "");

        public UserGroupViewModel(long id)
        {
            GroupId = id;
            UsersCommand = new Command(() => { if (UserGroup != null) NavigationService.Instance.UserGroupUsers(UserGroup); });
            AuthorizationsCommand = new Command(() => { if (UserGroup != null) NavigationService.Instance.UserGroupAuthorizations(UserGroup); });
            UpdateDescriptionCommand = new DSAsyncCommand(UpdateDescription);
            DeleteCommand = new DSAsyncCommand(Delete);
        }

        public override void OnAppear()
        {
            base.OnAppear();

            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Application.Current as App).ShowLoading();

            UserGroup = await FTApiService.Instance.UserGroupInfo(GroupId);

            if (UserGroup == null)
                UserDialogs.Instance.Alert("Beim Abrufen der Nutzergruppe ist ein Fehler aufgetreten");

            // Setting the description raises its own change; null raises every other display
            // property.
            LocalDescription = UserGroup?.Description ?? "";
            OnPropertyChanged(null);

            await (Application.Current as App).HideLoading();
        }

        private async Task UpdateDescription()
        {
            await (Application.Current as App).ShowLoading();

            bool? result = await FTApiService.Instance.UserGroupUpdateDescription(GroupId, LocalDescription ?? "");
            if (result != true)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Application.Current as App).HideLoading();

            await ReloadData();
        }

        private async Task Delete()
        {
            var values = new string[]
            {
                "Nutzergruppe löschen"
            };
            var choice = await DSAlertView.ShowActionAlertAsync("Fortfahren?", "Abbrechen", null, values);

            if (values.Contains(choice))
            {
                await (Application.Current as App).ShowLoading();

                bool? result = await FTApiService.Instance.UserGroupDelete(GroupId);
                if (result == true)
                    UserDialogs.Instance.Alert("Die Nutzergruppe wurde gelöscht");
                else
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Application.Current as App).HideLoading();

                // Only a deleted group leaves its screen.
                if (result == true)
                    NavigationService.Instance.Pop();
            }
        }
    }
}
