/*
 * Drives the app end to end through an AppSession to check login, a session kept across restarts,
 * logout, token expiry, the upload banner and crash reports. Each test starts its own session in a
 * using block, so the session is disposed when the test ends. The tests act through view-model
 * commands and read the results from the top view, the printed console lines, GlobalRecordService
 * and the stored files. Restart builds a new app, which shows what a later start keeps and what it
 * drops.
 */
using System;
using System.IO;
using System.Linq;
using FastTrack_Mobile.Helpers;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class SessionTests
    {
        [Fact]
        public void LoginOpensTheMainMenu()
        {
            // With its default arguments Start ends on the main menu, logged in as admin, whose
            // user identifier is "1".
            using var s = AppSession.Start();
            Assert.IsType<MainMenuView>(s.Top);
            Assert.Equal("admin", s.App.CurrentUser.Name);
            Assert.Equal("1", GlobalRecordService.UserIdentifier);
            Assert.Contains("Nutzergruppen", s.Model<MainMenuViewModel>().Items.Select(x => x.Title));
        }

        [Fact]
        public void WrongPasswordAndEmptyFieldAreAnsweredOnTheLoginScreen()
        {
            // user: null starts without logging in, so the login screen stays on top for the
            // commands below.
            using var s = AppSession.Start(user: null);
            var login = s.Model<LoginViewModel>();

            login.Name = "admin";
            login.Password = "falsch";
            login.LoginCommand.Execute(null);
            s.PumpALittle();
            // The expected alert is built from FTApiError's German text for status 401, so the
            // check follows whatever that description returns.
            Assert.True(s.Printed("ALERT Anmeldung fehlgeschlagen: " + new FTApiError { StatusCode = 401 }.GetGermanStatusDescription()));

            // An empty password is answered with its own alert. Neither attempt may leave the
            // login view or set a current user.
            login.Password = "";
            login.LoginCommand.Execute(null);
            s.PumpALittle();
            Assert.True(s.Printed("ALERT Anmeldung: Bitte Benutzername und Passwort eingeben"));
            Assert.IsType<LoginView>(s.Top);
            Assert.Null(s.App.CurrentUser);
        }

        [Fact]
        public void SessionIsKeptAcrossARestartAndClearedByLogout()
        {
            using var s = AppSession.Start();
            // A new FTApiService being authorized after Restart shows that the token was stored,
            // not only kept by the old app.
            s.Restart();
            Assert.IsType<MainMenuView>(s.Top);
            Assert.True(new FTApiService().IsAuthorized, "the token is read back from the stored properties");

            var menu = s.Model<MainMenuViewModel>();
            menu.ItemSelectedCommand.Execute(menu.Items.Single(x => x.Title == "Abmelden"));
            // Logout reaches the login view asynchronously. Run waits for that view before the
            // cleared user identifier is checked.
            s.Run(() => s.Top is LoginView);
            Assert.Null(GlobalRecordService.UserIdentifier);

            // A second restart after logout must find no token, so logout also removed the stored
            // session.
            s.Restart();
            Assert.IsType<LoginView>(s.Top);
            Assert.False(new FTApiService().IsAuthorized);
        }

        [Fact]
        public void RefusedTokenRefreshLeadsToLogin()
        {
            using var s = AppSession.Start(tokenLifetime: TimeSpan.FromSeconds(1));
            // The token lives for one second. Waiting until 1.2 s of wall time has passed makes
            // sure it has expired before the restart, which must then end on the login view.
            var expired = DateTime.UtcNow.AddSeconds(1.2);
            s.Run(() => DateTime.UtcNow > expired);

            s.Restart();
            s.Run(() => s.Top is LoginView);
            Assert.Null(s.App.CurrentUser);
        }

        [Fact]
        public void BannerCountsRecordsWaitingForUpload()
        {
            using var s = AppSession.Start();
            // Without a latitude the record stays pending, so the page header counts it as 1. Once
            // a latitude is set, the next send empties the queue and removes the header.
            LocationService.Instance.CurrentLatitude = null;
            var record = GlobalRecordService.Instance.CreateTaskRecord(new FTApiTask { TaskId = 999, Name = "Prüfen" });
            record.WorldId = "W-1";
            record.Save();

            GlobalRecordService.Instance.SendRecords();
            // Both conditions are checked together, so the banner is read only after the send has
            // finished.
            s.Run(() => !GlobalRecordService.Instance.IsSending && (s.Page.HeaderView as Label)?.Text == "Aufgaben warten auf Übertragung: 1");

            LocationService.Instance.CurrentLatitude = 52.52;
            GlobalRecordService.Instance.SendRecords();
            s.Run(() => !GlobalRecordService.Instance.IsSending && s.Page.HeaderView == null);
            Assert.Equal(0, GlobalRecordService.Instance.PendingRecords);
        }

        [Fact]
        public void CrashReportIsShownAndLoggedAtTheNextStart()
        {
            using var s = AppSession.Start();
            // At the next start the traced exception shows as an alert, its message is written to
            // the FileLogger log, and the crashes folder under the session folder ends up empty.
            CrashTracer.SharedInstance.TraceException(new InvalidOperationException("kaputt"));

            s.Restart();
            s.PumpALittle();
            Assert.True(s.Printed("ALERT Absturz:"));
            Assert.Contains("kaputt", File.ReadAllText(FileLogger.Instance.LogFilePath));
            Assert.Empty(Directory.GetFiles(Path.Combine(s.Folder, "crashes")));
        }
    }
}
