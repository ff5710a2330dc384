using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalneZa.Model;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Logs in with user name and password; on success the user's task lists and the tire types
    /// are loaded, pending records are sent and the main menu opens.
    /// </summary>
    public class LoginViewModel : DSNavigationViewModel
    {
        public string Name { get; set; }
        public string Password { get; set; }

        public ICommand LoginCommand { get; set; }

        public LoginViewModel()
        {
            LoginCommand = new DSAsyncCommand(Login);
        }

        private async Task Login()
        {
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrEmpty(Password))
            {
                UserDialogs.Instance.Alert("Bitte Benutzername und Passwort eingeben", "Anmeldung");
                return;
            }

            var app = Application.Current as App;
            await app.ShowLoading();
            var user = await FTApiService.Instance.Login(Name.Trim(), Password);
            await app.HideLoading();

            if (user == null)
            {
                if (FTApiService.Instance.LastError != null)
                    UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Anmeldung fehlgeschlagen");
                else
                    UserDialogs.Instance.Alert("Der Server ist nicht erreichbar", "Anmeldung fehlgeschlagen");
                return;
            }

            app.CurrentUser = user;
            FTApiService.Instance.PersistAccessToken(app.Properties);
            await app.SavePropertiesAsync();

            await StartSessionAsync();
            NavigationService.Instance.Main();
        }

        /// <summary>
        /// Loads what a logged-in user needs and sends the records left from before.
        /// </summary>
        public static async Task StartSessionAsync()
        {
            await GlobalRecordService.Instance.UpdateTaskList();
            await TireService.Instance.RefreshAsync();
            GlobalRecordService.Instance.SendRecords();
        }
    }
}
