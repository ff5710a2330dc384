using System.IO;
using System.Linq;
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.Subviews;
using FastTrack_Mobile.View;
using StandIns;
using Xamarin.Forms;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartAsksForPermissionsOnceThenGoesToLogin()
        {
            var folder = Phone.Init();
            // The permission file lies in the phone folder, so the answers given here are still
            // there for the restarted app below.
            PermissionStore.FilePath = Path.Combine(folder, "permissions.txt");
            GlobalRecordService.BaseDirectoryPath = folder;
            // Five "y" lines are queued so that every console permission prompt is granted. The
            // output is captured to check the camera prompt afterwards.
            StandInConsole.In = new StringReader("y\ny\ny\ny\ny\n");
            StandInConsole.Out = new StringWriter();

            var app = new App();
            var page = (DSNavigationPage)app.MainPage;
            app.SendStart();
            Phone.Run(() => page.Container.TopView is AuthorizationView);

            Phone.Tap(page.Container.TopView, "Berechtigungen erteilen");
            Phone.Run(() => page.Container.TopView is LoginView);
            Assert.Contains("PERMISSION Camera (y/n)", StandInConsole.Out.ToString());

            var restarted = new App();
            restarted.SendStart();
            var restartedPage = (DSNavigationPage)restarted.MainPage;
            Phone.Run(() => restartedPage.Container.TopView is LoginView);
        }
    }
}
