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
    /// Lists all users (name, full name); a tap opens the user, NewUserCommand creates one by
    /// prompts.
    /// </summary>
    public class UsersViewModel : ListViewModel
    {
        public IDSAsyncCommand NewUserCommand { get; set; }

        public UsersViewModel()
        {
            NewUserCommand = new DSAsyncCommand(async () =>
            {
                if (await NewUser(null) != null)
                    ReloadData();
            });
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            var users = await FTApiService.Instance.UserList();
            if (users == null)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Application.Current as App).HideLoading();

            return UserItems(users);
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            NavigationService.Instance.User((item.Value as FTApiUserInfo).UserId);
        }

        /// <summary>
        /// One row per user: the user name as title, the person's name as subtitle.
        /// </summary>
        internal static List<TextItemViewModel> UserItems(IEnumerable<FTApiUserInfo> users)
        {
            var items = new List<TextItemViewModel>();
            foreach (var user in users ?? new List<FTApiUserInfo>())
            {
                items.Add(new TextItemViewModel(user)
                {
                    TitleFunc = (val) => (val as FTApiUserInfo)?.Name,
                    SubtitleFunc = (val) => (val as FTApiUserInfo)?.FullName
                });
            }
            return items;
        }

        /// <summary>
        /// Asks for the user name and then the person's name and creates the user (in the group,
        /// when one is given) with the server's default password. A cancelled or blank answer
        /// stops without a call; answers the new user, or null.
        /// </summary>
        internal static async Task<FTApiUserInfo> NewUser(long? groupId)
        {
            var name = await Ask("Benutzernamen eingeben");
            var fullName = name == null ? null : await Ask("Personennamen eingeben");
            if (fullName == null)
                return null;

            await (Application.Current as App).ShowLoading();

            var user = await FTApiService.Instance.UserNew(name, fullName, groupId);

            await (Application.Current as App).HideLoading();

            if (user != null)
                UserDialogs.Instance.Alert("Der Benutzer wurde erfolgreich angelegt", user.Name);
            else
                AlertLastError();

            return user;
        }

        /// <summary>
        /// Shows the server's error answer, or the general error text when no answer came.
        /// </summary>
        internal static void AlertLastError()
        {
            UserDialogs.Instance.Alert(FTApiService.Instance.LastError?.GetGermanStatusDescription() ?? "Beim Abruf der Daten ist ein Fehler aufgetreten", "Es ist ein Fehler aufgetreten");
        }

        /// <summary>
        /// The confirmed, non-blank text of a name prompt; null otherwise.
        /// </summary>
        internal static async Task<string> Ask(string title, string okText = "Weiter")
        {
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = okText,
                CancelText = "Abbrechen",
                Title = title
            });
            return result.Ok && !string.IsNullOrWhiteSpace(result.Text) ? result.Text.Trim() : null;
        }
    }
}
