/*
 * Boots the app and handles its lifecycle. Startup and resume both check five runtime permissions
 * first. Missing permissions send the user to the authorization screen; otherwise the app
 * continues to login, network monitoring and background sync. The signed-in user is kept as JSON
 * in the persisted application properties, and Logout clears it along with the stored access
 * token. A reference counter lets nested callers share a single loading overlay.
 */
using FastTrack_Mobile.Helpers;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using CalneZa.Model;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Vapolia.WheelPickerCore;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            // Experimental flags must be set before any page that uses MediaElement is built, so
            // this runs before InitializeComponent.
            Device.SetFlags(new[] { "MediaElement_Experimental" });
            
            Vapolia.WheelPickerCore.Config.License = "YOUR_WHEELPICKER_LICENSE_KEY";

            InitializeComponent();

            // The process-wide TLS hook is registered before any page or service can make a
            // request.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ServicePointManager_ServerCertificateValidationCallback;

            CalneZa.View.DSNavigationPage mainPage = new MainPage();
            // The alert, loading and progress views are pointed at the root page so they know
            // where to attach.
            CalneZa.View.DSAlertView.DefaultNavigationPage = mainPage;
            CalneZa.View.DSLoadingView.DefaultNavigationPage = mainPage;
            CalneZa.View.DSProgressView.DefaultNavigationPage = mainPage;
            MainPage = mainPage;
        }

        public bool HasPermissions { get; private set; }

        protected override void OnStart()
        {
            // Runs on the main thread because the permission check may show system UI. Crash
            // reports are checked on both branches, after startup or authorization has begun.
            Device.BeginInvokeOnMainThread(async () => {
                await UpdatePermissions();
                if (HasPermissions)
                {
                    await AppStartup();
                }
                else
                {
                    NavigationService.Instance.Authorize();
                }

                await CrashTracer.SharedInstance.CheckCrashReports();
            });
        }
        
        private async Task UpdatePermissions()
        {
            // All five statuses are only checked here, never requested. Requesting is left to the
            // authorization screen.
            var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>();
            var galleryStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.PhotosPermission>();
            var locationStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationWhenInUsePermission>();
            var micStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.MicrophonePermission>();
            var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();

            HasPermissions = cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted &&
                galleryStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted &&
                locationStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted &&
                micStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted &&
                storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

        /// <summary>
        /// Re-checks permissions itself, so HasPermissions is current even when this is called from
        /// outside OnStart.
        /// </summary>
        public async Task AppStartup()
        {
            await UpdatePermissions();
            NavigationService.Instance.Login();
            NetworkStatusService.Instance.StartMonitor();
        }

        protected override void OnSleep()
        {
            NetworkStatusService.Instance.StopMonitor();
            // The token is written into Properties before the save, so the saved snapshot includes
            // it.
            FTApiService.Instance.PersistAccessToken(App.Current.Properties);
            Current.SavePropertiesAsync().FireAndForgetAsync();
        }

        protected override void OnResume()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await UpdatePermissions();
                if (HasPermissions)
                {
                    NetworkStatusService.Instance.StartMonitor();
                    if (FTApiService.Instance.IsAuthorized)
                    {
                        // The refresh is not awaited, so record sending and tire refresh start at
                        // once, before the token refresh's five-second delay ends.
                        RefreshAccessTokenAsync().FireAndForgetAsync();
                        GlobalRecordService.Instance.SendRecords();
                        TireService.Instance.RefreshAsync().FireAndForgetAsync();
                    }
                    else
                    {
                        // A resumed session that is no longer authorized is cleared and returned
                        // to login.
                        Logout();
                    }
                }
                else
                {
                    NavigationService.Instance.Authorize();
                }
            });
        }

        public async Task RefreshAccessTokenAsync()
        {
            // The delay gives the network monitor started in OnResume time to report connectivity
            // before the check below.
            await Task.Delay(5000);

            if (NetworkStatusService.Instance.NetworkConnectionAvailable && FTApiService.Instance.IsAuthorized)
            {
                var loggedIn = await FTApiService.Instance.RefreshAccessToken();
                // Only an explicit false logs the user out. A null result, such as an inconclusive
                // refresh, keeps the session.
                if (loggedIn.HasValue && loggedIn == false)
                {
                    Device.BeginInvokeOnMainThread(Logout);
                }
            }
        }

        bool ServicePointManager_ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when it has no policy errors and its subject contains
            // one of the two substrings. Every other certificate, valid or not, is logged and
            // rejected.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                if (certificate.Subject.Contains("the-api") || certificate.Subject.Contains("feelfree"))
                {
                    return true;
                }
            }
            System.Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                certificate.Subject, certificate.ToString());
            return false;
        }

        public bool GoBack()
        {
            // Returns true when the back press was handled. If a modal view is shown but
            // page.CanGoBack is false, nothing is popped yet true is still returned, so the press
            // is consumed.
            if (MainPage is CalneZa.View.DSNavigationPage page)
            {
                if (page.HasModalView || page.Container.CanGoBack)
                {
                    if (page.HasModalView && page.CanGoBack)
                    {
                        page.PopModalView(animated: true).FireAndForgetAsync();
                    }
                    else if (!page.HasModalView && page.Container.CanGoBack)
                    {
                        page.Container.Pop(page.Container.BackAnimationEnabled);
                    }
                    return true;
                }
            }
            return false;
        }

        public FTApiUserInfo CurrentUser
        {
            get
            {
                try
                {
                    // A missing key makes the indexer throw. That exception is caught below, so
                    // the property yields null. Each read deserializes again and returns a new
                    // object.
                    var userJSON = Current.Properties["CurrentUserJSON"] as string;
                    if (userJSON != null)
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<FTApiUserInfo>(userJSON);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    var userJSON = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                    Current.Properties["CurrentUserJSON"] = userJSON;
                    GlobalRecordService.UserIdentifier = value.UserId.ToString();
                }
                else
                {
                    // Null is stored rather than the key being removed, so later reads find null
                    // and return null.
                    Current.Properties["CurrentUserJSON"] = null;
                }
                Current.SavePropertiesAsync().FireAndForgetAsync();
            }
        }

        public void Logout()
        {
            // Order matters here. The cleared token is persisted so it is not restored on the next
            // start, and navigation runs last, once all state is reset.
            CurrentUser = null;
            FTApiService.Instance.ClearAccessToken();
            FTApiService.Instance.PersistAccessToken(App.Current.Properties);
            GlobalRecordService.UserIdentifier = null;
            NavigationService.Instance.Login();
        }

        /// <summary>
        /// Counts outstanding ShowLoading calls so nested operations share one overlay. For
        /// example, two shows and one hide leave the count at 1, and the overlay stays visible.
        /// </summary>
        private int LoadingRefCounter { get; set; }

        public async Task ShowLoading()
        {
            LoadingRefCounter++;
            // The overlay is shown only on the transition from 0 to 1.
            if (LoadingRefCounter == 1)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Laden", Acr.UserDialogs.MaskType.Black);
            }
        }

        public async Task HideLoading()
        {
            LoadingRefCounter--;
            // An unmatched HideLoading is clamped at 0, so a later ShowLoading still reaches 1 and
            // shows the overlay.
            if (LoadingRefCounter < 0) LoadingRefCounter = 0;
            if (LoadingRefCounter == 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
    }
}
