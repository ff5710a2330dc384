/*
 * Drives the object screens of the app end to end through an AppSession. Each test seeds server
 * data through the FTApiService singleton, then opens screens by menu entry, scanned code, NFC tag
 * or NavigationService, and checks the resulting view models, alerts and server state. Seed and
 * Wait are the shared setup. Menu expects the main menu on top, so tests go back with Home between
 * cases. Prompt answers are given before the step that asks for them, and ObjectScreen is also
 * used by the record task tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Plugin.NFC;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace FastTrack_Mobile.Tests
{
    public class ObjectTests
    {
        /// <summary>
        /// Seeding goes through the singleton service rather than the screens, so each test starts
        /// from known server data.
        /// </summary>
        private static FTApiService Api => FTApiService.Instance;

        /// <summary>
        /// Polls through the session's Run instead of blocking on Result at once, so Result is only
        /// read after the task has finished.
        /// </summary>
        private static T Wait<T>(AppSession s, Task<T> task)
        {
            s.Run(() => task.IsCompleted);
            // A faulted task throws here, so a failed seeding call fails the test at the step that
            // made it.
            return task.Result;
        }

        /// <summary>
        /// A parent type with the groups "Halle A" and "Halle B", a part type with "Teile", and the
        /// object "Presse" in Halle A known as P-1.
        /// </summary>
        private static FTApiWorldObject Seed(AppSession s)
        {
            // A parent type (second argument true) and a plain one. Groups belong to one type,
            // which the group-change and create tests rely on when only one type's groups may be
            // offered.
            var machine = Wait(s, Api.ObjectTypeNew("Maschine", true));
            var part = Wait(s, Api.ObjectTypeNew("Bauteil", false));
            var hallA = Wait(s, Api.ObjectGroupNew("Halle A", machine.TypeId));
            // Halle B is not kept; it exists so a group change has a second group of the press's
            // type to offer.
            Wait(s, Api.ObjectGroupNew("Halle B", machine.TypeId));
            Wait(s, Api.ObjectGroupNew("Teile", part.TypeId));
            // P-1 is the world id that the scan, NFC and typed-id paths look up. The four nulls
            // leave the remaining arguments unset.
            return Wait(s, Api.ObjectNew("Presse", machine.TypeId, hallA.GroupId, "P-1", null, null, null, null));
        }

        private static void Menu(AppSession s, string entry)
        {
            // Finds the entry by its exact title, and First throws when no item has it. This needs
            // the main menu's view model to be the current one.
            var menu = s.Model<MainMenuViewModel>();
            menu.ItemSelectedCommand.Execute(menu.Items.First(x => x.Title == entry));
            s.PumpALittle();
        }

        /// <summary>
        /// Internal so RecordTaskTests can import it with using static. Waiting for idleness as
        /// well as the view type keeps assertions from reading the model while loading is still in
        /// progress.
        /// </summary>
        internal static WorldObjectViewModel ObjectScreen(AppSession s)
        {
            s.Run(() => s.Top is WorldObjectView && s.Idle);
            return s.Model<WorldObjectViewModel>();
        }

        private static void Home(AppSession s)
        {
            // Resets navigation to the main menu so the next Menu call finds MainMenuViewModel on
            // top.
            NavigationService.Instance.Main();
            s.PumpALittle();
        }

        [Fact]
        public void OpensAnObjectByEachCodeFormByNfcAndByTypedId()
        {
            using var s = AppSession.Start();
            var press = Seed(s);
            // Registers tag 04AB on the press with the description vorne, so the NFC step below
            // resolves to it.
            Wait(s, Api.ObjectAddWorldId(press.InternalId, "04AB", "vorne", null, null));

            // The same world id in three encodings must each open the press: a JSON object with an
            // id field and an extra v field, the bare text, and a link carrying worldId among
            // other query parameters.
            foreach (var code in new[] { "{\"id\":\"P-1\",\"v\":2}", "P-1", "https://ft.example/o?worldId=P-1&x=1" })
            {
                Menu(s, "Objekt scannen");
                // The return value is asserted so that a code no view received fails here, rather
                // than as a timeout in ObjectScreen.
                Assert.True(ZXingScannerView.PresentCode(code));
                Assert.Equal("Presse", ObjectScreen(s).Name);
                Home(s);
            }

            // Switching NFC off closes the dialog; while it is off, the dialog does not open.
            Menu(s, "Objekt per NFC öffnen");
            CrossNFC.Current.IsEnabled = false;
            s.PumpALittle();
            Assert.False(s.Page.HasModalView);
            Menu(s, "Objekt per NFC öffnen");
            // Re-enabled only after the menu call, so the alert comes from the check made when the
            // entry is chosen. The tag step below needs NFC on again.
            CrossNFC.Current.IsEnabled = true;
            Assert.True(s.Printed("ALERT : NFC nicht verfügbar"));
            Assert.False(s.Page.HasModalView);

            Menu(s, "Objekt per NFC öffnen");
            // The tag id registered above must lead to the press, and its group name confirms that
            // the right object loaded.
            Assert.True(CrossNFC.Current.PresentTag("04AB"));
            Assert.Equal("Halle A", ObjectScreen(s).GroupName);
            Home(s);

            // The typed-id prompt opened by the next menu entry takes this answer.
            s.Answer("P-1");
            Menu(s, "Objekt-ID eingeben");
            // An object opened by id offers recording tasks.
            Assert.True(ObjectScreen(s).CanCreateTaskRecords);
            Home(s);

            // The light row turns the torch on; a cancelled scan stays on the menu.
            Menu(s, "Objekt scannen");
            // FindByName searches the scanner page that is shown modally. Single below requires
            // the torch row to carry exactly one tap recognizer.
            var light = s.Page.ModalView.FindByName<StackLayout>("TorchLayout");
            Assert.True(light.IsVisible);
            light.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(light);
            Assert.True(s.Page.ModalView.FindByName<Switch>("TorchSwitch").IsToggled);
            s.Tap("Abbrechen");
            Assert.IsType<MainMenuView>(s.Top);
        }

        [Fact]
        public void AnUnknownIdCreatesTheObjectBelowTheParentAndCancellingLeaves()
        {
            // Only the server's own data gives an object a description.
            var seed = Path.GetTempFileName();
            // Gives the server one admin user, a parent type and a plain type, one group per type,
            // and the press with a description that contains a link. GetTempFileName has already
            // created the file, which is overwritten here.
            File.WriteAllText(seed, @"{ ""Users"": [{ ""Name"": ""admin"", ""Password"": ""admin"", ""Type"": 1 }],
                ""ObjectTypes"": [{ ""Name"": ""Maschine"", ""IsParentObject"": true }, { ""Name"": ""Bauteil"" }],
                ""ObjectGroups"": [{ ""Name"": ""Halle A"", ""TypeId"": 1 }, { ""Name"": ""Teile"", ""TypeId"": 2 }],
                ""Objects"": [{ ""Name"": ""Presse"", ""TypeId"": 1, ""GroupId"": 1, ""WorldId"": ""P-1"", ""Description"": ""Handbuch: https://ft.example/presse"" }] }");
            using var s = AppSession.Start(seedPath: seed);
            // Deleted right after Start, so the session has read the seed by the time Start
            // returns.
            File.Delete(seed);

            // X-1 matches no object, so the typed id leads to the creation offer. Cancelling it
            // must leave nothing on the server, which the null lookup checks.
            s.Answer("X-1");
            Menu(s, "Objekt-ID eingeben");
            s.Tap("Abbrechen");
            s.PumpALittle();
            Assert.IsType<MainMenuView>(s.Top);
            // The lookup returns null for an id no object holds.
            Assert.Null(Wait(s, Api.ObjectInfoByWorldId("X-1")));

            // The description is shown, and tapping it opens its link.
            s.Answer("P-1");
            Menu(s, "Objekt-ID eingeben");
            var press = ObjectScreen(s);
            Assert.Equal("Handbuch: https://ft.example/presse", press.ParsedDescription);
            // UriOpened is replaced to capture what the command opens. The ?. makes a missing call
            // fail the assertion instead of throwing.
            Uri opened = null;
            FormsPlatform.PhonePlatform.UriOpened = uri => opened = uri;
            press.DescriptionCommand.Execute(null);
            Assert.Equal("https://ft.example/presse", opened?.ToString());
            Home(s);

            // An unknown world id, given with a parent object and a description for the id, leads
            // straight to creation; the chosen type, group and prompted name become the new
            // object.
            NavigationService.Instance.Object(worldId: "K-1", worldIdDescription: "Etikett", worldObject: press.WorldObject);
            s.PumpALittle();
            s.Tap("Objekt anlegen");
            // Choosing the plain type leaves only its groups in the next choice, so Halle A, a
            // group of the parent type, must be absent.
            s.Tap("Bauteil");
            // Only the groups of the chosen type are offered.
            Assert.Null(Phone.Button(s.Page.ModalView, "Halle A"));
            // The name is given before tapping the group, the step after which the name is asked.
            s.Answer("Kolben");
            s.Tap("Teile");

            var screen = ObjectScreen(s);
            Assert.Equal("Kolben", screen.Name);
            // The parent's name and description are carried onto the child's screen.
            Assert.Equal("Presse", screen.ParentName);
            Assert.Equal("Handbuch: https://ft.example/presse", screen.ParsedParentDescription);
            Assert.Equal("Teile", screen.GroupName);
            // On the server, the new object holds the world id description given above and a
            // single parent link to the press.
            var created = Wait(s, Api.ObjectInfoByWorldId("K-1"));
            Assert.Equal("Etikett", created.WorldIds.Single().Description);
            Assert.Equal(press.WorldObject.InternalId, created.Parents.Single().InternalId);
        }

        [Fact]
        public void AFailedLoadAlertsAndLeavesTheScreen()
        {
            using var s = AppSession.Start();

            // An unknown internal id is not offered for creation.
            NavigationService.Instance.Object(objectId: 999);
            s.PumpALittle();
            // The server's not-found message is part of the alert, and the app returns to the menu
            // instead of staying on an empty object screen.
            Assert.True(s.Printed("ALERT Beim Abruf der Daten ist ein Fehler aufgetreten: Der Eintrag wurde nicht gefunden"));
            Assert.IsType<MainMenuView>(s.Top);

            // Pointing the static base URL at a loopback port with nothing serving makes the
            // request fail without an answer, so the alert carries no server message.
            ApiConfig.BaseUrl = "http://127.0.0.1:9";
            NavigationService.Instance.Object(worldId: "P-1");
            s.PumpALittle();
            Assert.True(s.Printed("ALERT : Beim Abruf der Daten ist ein Fehler aufgetreten"));
            Assert.IsType<MainMenuView>(s.Top);
        }

        [Fact]
        public void GroupChangeOffersTheOtherGroupsOfTheTypeAndMediaOpenThePreview()
        {
            using var s = AppSession.Start();
            var press = Seed(s);
            // A task and two uploaded files give the press one record with two media attachments:
            // a photo with a comment, and a video.
            var task = Wait(s, Api.TaskNew("Wartung"));
            var path = Path.Combine(s.Folder, "foto.jpg");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var file = Wait(s, Api.FileUpload(path));
            var photo = new FTApiMediaAttachment { Type = FTApiMediaAttachment.MediaType.Image, Value = file.FileId, Comment = "Ölstand" };
            // The video's file name holds <, > and &, which must come back escaped in the HTML of
            // the preview page.
            var videoPath = Path.Combine(s.Folder, "Halle <B> & Tor.mp4");
            File.WriteAllBytes(videoPath, new byte[] { 4, 5, 6 });
            var video = new FTApiMediaAttachment { Type = FTApiMediaAttachment.MediaType.Video, Value = Wait(s, Api.FileUpload(videoPath)).FileId };
            // Recorded with a position and text; MediaRecords lists the photo first and the video
            // second, as the indexes below rely on.
            Wait(s, Api.ObjectRecordTask(press.InternalId, null, task.TaskId, 52.52, 13.405, "Öl", new[] { photo, video }));

            NavigationService.Instance.Object(press.InternalId);
            var screen = ObjectScreen(s);
            // The group choice offers only the other groups of the press's type, not its current
            // group and not a group of the plain type.
            screen.GroupCommand.Execute(null);
            s.PumpALittle();
            Assert.Null(Phone.Button(s.Page.ModalView, "Halle A"));
            Assert.Null(Phone.Button(s.Page.ModalView, "Teile"));
            s.Tap("Halle B");
            s.PumpALittle();
            // The screen's model shows the new group once the choice has been made.
            Assert.Equal("Halle B", screen.GroupName);

            // The photo's preview is a UriImageSource pointing at the server's URL for its file
            // id. The cast throws if the preview is built any other way.
            var media = screen.MediaRecords[0];
            Assert.Equal(Api.FileUrl(file.FileId), ((UriImageSource)media.Preview).Uri.ToString());
            screen.MediaRecordCommand.Execute(media);
            s.PumpALittle();
            // Executing the command on a photo opens the preview page on top.
            Assert.IsType<MediaPreviewView>(s.Top);

            // A video is downloaded and played under the server's file name, kept as text in the page.
            NavigationService.Instance.Pop();
            screen.MediaRecordCommand.Execute(screen.MediaRecords[1]);
            Assert.Contains("Halle &lt;B&gt; &amp; Tor.mp4\" controls", VideoPage(s));

            // A server that names no file: the video keeps the name in its address.
            var plain = WebApplication.Create();
            plain.Urls.Add("http://127.0.0.1:0");
            plain.MapGet("/videos/clip.mp4", () => Results.Bytes(new byte[] { 7, 8, 9 }, "video/mp4"));
            // StartAsync and StopAsync run on a pool thread before Wait blocks, so their
            // continuations do not need this thread.
            Task.Run(() => plain.StartAsync()).Wait();
            NavigationService.Instance.Pop();
            // The preview gets the video's address directly, with the video hint and no further
            // data.
            NavigationService.Instance.MediaPreview(plain.Urls.First() + "/videos/clip.mp4", MediaPreviewTypeHint.Video, null);
            // Without a server-side name, the last segment of the address becomes the name in the
            // page.
            Assert.Contains("clip.mp4\" controls", VideoPage(s));
            Task.Run(() => plain.StopAsync()).Wait();
        }

        /// <summary>
        /// The page that the video preview on top shows, once its download has finished.
        /// </summary>
        private static string VideoPage(AppSession s)
        {
            // Waits until the app is idle, no modal view is open and a WebView is on the top page.
            // Single then requires exactly one WebView, and the cast requires its source to be
            // inline HTML.
            s.Run(() => s.Idle && !s.Page.HasModalView && Phone.Descendants(s.Top).OfType<WebView>().Any());
            return ((HtmlWebViewSource)Phone.Descendants(s.Top).OfType<WebView>().Single().Source).Html;
        }

        [Fact]
        public void LinksAChildRefusesItselfAndUnlinks()
        {
            using var s = AppSession.Start();
            var press = Seed(s);
            // A second object with the press's type and group and world id K-1, to be linked as a
            // child.
            Wait(s, Api.ObjectNew("Kolben", press.Type.TypeId, press.Group.GroupId, "K-1", null, null, null, null));

            NavigationService.Instance.Object(press.InternalId);
            ObjectScreen(s).ChildrenCommand.Execute(null);
            s.PumpALittle();
            var links = s.Model<WorldObjectChildrenViewModel>();

            // K-1 answers the prompt that the Manuelle Eingabe choice opens.
            s.Answer("K-1");
            links.NewChildCommand.Execute(null);
            s.PumpALittle();
            s.Tap("Manuelle Eingabe");
            // The new link shows on the links screen at once.
            Assert.Equal("Kolben", links.Children.Single().Name);

            // Offline, the lookup answers nothing: the error is shown and the known links stay.
            var online = ApiConfig.BaseUrl;
            ApiConfig.BaseUrl = "http://127.0.0.1:9";
            s.Answer("K-2");
            links.NewChildCommand.Execute(null);
            s.PumpALittle();
            s.Tap("Manuelle Eingabe");
            Assert.True(s.Printed("ALERT : Beim Abruf der Daten ist ein Fehler aufgetreten"));
            // The failed lookup leaves the existing child list untouched.
            Assert.True(links.HasChildren);
            // The base URL is put back so later lookups reach the server again.
            ApiConfig.BaseUrl = online;

            links.NewChildCommand.Execute(null);
            s.PumpALittle();
            s.Tap("Code Scannen");
            // Scanning the press's own world id from its links screen is refused, and the child
            // list keeps its one entry.
            Assert.True(ZXingScannerView.PresentCode("P-1"));
            s.PumpALittle();
            Assert.True(s.Printed("Objekte können nicht mit sich selbst verknüpft werden"));
            Assert.Single(links.Children);

            links.ChildOptionsCommand.Execute(links.Children.Single());
            s.PumpALittle();
            // The option sheet and the step after it each offer a button with this text; only
            // after both taps is the child gone.
            s.Tap("Verknüpfung lösen");
            s.Tap("Verknüpfung lösen");
            Assert.Empty(links.Children);
        }

        [Fact]
        public void AddsAndRemovesAWorldId()
        {
            using var s = AppSession.Start();
            var press = Seed(s);

            NavigationService.Instance.Object(press.InternalId);
            // Opens the press's world id list, which starts with P-1 from Seed.
            ObjectScreen(s).WorldIdsCommand.Execute(null);
            s.PumpALittle();
            var ids = s.Model<WorldObjectWorldIdsViewModel>();

            ids.NewWorldIdCommand.Execute(null);
            s.PumpALittle();
            s.Tap("NFC-Tag Scannen");
            // The tag description is answered before the tag arrives, and the new row shows it as
            // its subtitle.
            s.Answer("vorne");
            Assert.True(CrossNFC.Current.PresentTag("04CD"));
            s.PumpALittle();
            // The seed id comes first and the new tag second, which is why Items[1] is checked for
            // the subtitle.
            Assert.Equal(new[] { "P-1", "04CD" }, s.Rows(ids));
            Assert.Equal("vorne", ids.Items[1].Subtitle);

            // An id another object holds is refused with the server's reason.
            Wait(s, Api.ObjectNew("Fräse", press.Type.TypeId, press.Group.GroupId, "F-1", null, null, null, null));
            ids.NewWorldIdCommand.Execute(null);
            s.PumpALittle();
            // Two answers: the id F-1 and an empty description.
            s.Answer("F-1", "");
            s.Tap("Manuelle Eingabe");
            Assert.True(s.Printed("Der Eintrag existiert bereits"));

            ids.ItemOptionsCommand.Execute(ids.Items[0]);
            s.PumpALittle();
            // As with unlinking, the text is tapped twice before the row goes. Items[0] is P-1, so
            // only the tag remains.
            s.Tap("Welt ID entfernen");
            s.Tap("Welt ID entfernen");
            Assert.Equal(new[] { "04CD" }, s.Rows(ids));
        }

        [Fact]
        public void HistoryListsTaskRecordsWithLocationNamesAndOpensThem()
        {
            using var s = AppSession.Start();
            var press = Seed(s);
            // With radius 500 around 52.52, 13.405, the first record (0.0001° off on each axis,
            // about 11 m north and 7 m east) gets this location's name. The second, near 48.14,
            // 11.58, lies hundreds of kilometres away and gets no name.
            Wait(s, Api.LocationNew("Werk Berlin", 52.52, 13.405, 500));
            var start = Wait(s, Api.TaskNew("Einsatz Start"));
            var activity = Wait(s, Api.ActivityNew("Einsatz"));
            // Making the start task the activity's starting task lets its record appear as the
            // activity's start on the Activities tab.
            Wait(s, Api.ActivityAddStartingTask(activity.ActivityId, start.TaskId));
            Wait(s, Api.ObjectRecordTask(press.InternalId, null, start.TaskId, 52.5201, 13.4051, "los", null));
            Wait(s, Api.ObjectRecordTask(press.InternalId, null, start.TaskId, 48.1374, 11.5755, "weiter", null));

            NavigationService.Instance.Object(press.InternalId);
            ObjectScreen(s).TaskRecordsCommand.Execute(null);
            s.PumpALittle();
            // The history is a tab of the top page, so its view model is taken from the view's
            // BindingContext. The as cast yields null if the type differs.
            var history = Phone.Descendants(s.Top).OfType<WorldObjectTaskRecordsHistoryView>().Single().BindingContext as WorldObjectTaskRecordsHistoryViewModel;
            // Newest first: the later record comes before the earlier one.
            Assert.Equal(new[] { "weiter", "los" }, history.Items.Select(x => x.Text));
            Assert.Equal("Werk Berlin", history.Items[1].Location);
            Assert.DoesNotContain("Werk", history.Items[0].Location);
            // Both records carry the session's user, shown as Administrator.
            Assert.Equal("Administrator", history.Items[1].User);

            // The activity tab opens the record that started the activity.
            s.Tap("Activities");
            var startLabel = Phone.Descendants(s.Top).OfType<Label>().Single(x => x.Text == "Start: Einsatz Start");
            var tap = startLabel.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            // Runs the label's tap command with its own parameter, as a tap on the label would.
            tap.Command.Execute(tap.CommandParameter);
            s.PumpALittle();
            var record = s.Model<WorldObjectTaskRecordViewModel>();
            Assert.Equal("los", record.Text);
            // The record's location circle sits at its recorded latitude.
            Assert.Equal(52.5201, record.LocationCircles.Single().Latitude);
            // Given its navigation by the map renderer, as the phone gives it, the view centres the
            // map on the record's position.
            var map = Phone.Descendants(s.Top).OfType<MapsUIView>().Single();
            map.NavigateToAction = map.NativeMap.Navigator.NavigateTo;
            // Waits until the map has received a centre.
            s.Run(() => map.NativeMap.Center != null);
            // The centre is in spherical Mercator metres. ToLonLat turns it back into degrees,
            // with X as longitude and Y as latitude, and rounding to four places absorbs
            // conversion error (for example, 52.52010000x becomes 52.5201).
            var centre = Mapsui.Projection.SphericalMercator.ToLonLat(map.NativeMap.Center.X, map.NativeMap.Center.Y);
            Assert.Equal((52.5201, 13.4051), (Math.Round(centre.Y, 4), Math.Round(centre.X, 4)));
        }
    }
}
