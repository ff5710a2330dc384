using System.IO;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class SessionTests
    {
        [Fact]
        public void LoginOpensTheMainMenu()
        {
            using var session = AppSession.Start();
            Assert.IsType<MainMenuView>(session.Top);
            Assert.Equal("admin", session.App.CurrentUser.Name);
            Assert.Equal("1", GlobalRecordService.UserIdentifier);
        }
    }
}
