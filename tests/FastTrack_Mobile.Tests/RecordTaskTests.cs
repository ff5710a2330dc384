/*
 * Tests recording tasks against objects, and the locations that name positions. Setup seeds an
 * object with world id W1 plus tasks tied to nothing, to its type, to another type and to its
 * group, and authorizes them. Open and Save drive the record screen, while GlobalRecordService's
 * pending count and sending flag show what became of a saved record. Each open record has a folder
 * under the service's working directory until it is sent or abandoned.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DSFormsApplicationSupport.Media;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using Mapsui.UI;
using Xamarin.Forms;
using Xunit;
using static FastTrack_Mobile.Tests.ObjectTests;

namespace FastTrack_Mobile.Tests
{
    public class RecordTaskTests
    {
        private static T Wait<T>(AppSession s, Task<T> task)
        {
            // The cast to Task calls the non-generic overload; without it, overload resolution
            // would pick this method again and recurse.
            Wait(s, (Task)task);
            return task.Result;
        }

        private static void Wait(AppSession s, Task task) => s.Run(() => task.IsCompleted);

        private static FTApiService Api => FTApiService.Instance;
        private static GlobalRecordService Records => GlobalRecordService.Instance;

        /// <summary>
        /// An object W1 of a type and group, a general task, a task of that type and one of that
        /// group, all writable; answers the general task.
        /// </summary>
        private static FTApiTask Setup(AppSession s)
        {
            var type = Wait(s, Api.ObjectTypeNew("Palette", false));
            var group = Wait(s, Api.ObjectGroupNew("Lager", type.TypeId));
            Wait(s, Api.ObjectNew("P1", type.TypeId, group.GroupId, "W1", null, null, null, null));
            var other = Wait(s, Api.ObjectTypeNew("Kiste", false));
            var general = Wait(s, Api.TaskNew("Prüfen"));
            var typed = Wait(s, Api.TaskNew("Zählen"));
            // Zählen belongs to the object's type, Öffnen to the other type and Umlagern to the
            // object's group, so the selection tests can tell the filters apart.
            Wait(s, Api.TaskSetObjectType(typed.TaskId, type.TypeId));
            Wait(s, Api.TaskSetObjectType(Wait(s, Api.TaskNew("Öffnen")).TaskId, other.TypeId));
            Wait(s, Api.TaskSetObjectGroup(Wait(s, Api.TaskNew("Umlagern")).TaskId, group.GroupId));
            // Authorizes user group 1 for all tasks, then awaits UpdateTaskList so the service's
            // list is refreshed before any screen opens.
            Wait(s, Api.UserGroupAuthorizeAll(1));
            Wait(s, Records.UpdateTaskList());
            return general;
        }

        private static RecordTaskViewModel Open(AppSession s, FTApiTask task, string worldId)
        {
            // A null worldId leaves the id to be entered on the screen, as ShowWorldId reflects.
            NavigationService.Instance.RecordTask(task, worldId);
            s.PumpALittle();
            return s.Model<RecordTaskViewModel>();
        }

        private static void Save(AppSession s, RecordTaskViewModel record)
        {
            record.SaveCommand.Execute(null);
            s.PumpALittle();
            // Right after saving, the record counts as pending. Waiting for IsSending to clear
            // then shows whether sending kept it or dropped it.
            Assert.Equal(1, Records.PendingRecords);
            s.Run(() => !Records.IsSending);
            s.PumpALittle();
        }

        [Fact]
        public void SavedRecordWithTextAndPhotoIsSentWithItsFile()
        {
            using var s = AppSession.Start();
            // AddPhotoCommand is served by ConsoleMediaService, registered here for
            // IDSMediaService.
            DependencyService.Register<IDSMediaService, ConsoleMediaService>();
            var general = Setup(s);
            var photo = Path.Combine(s.Folder, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3, 4 });

            var record = Open(s, general, null);
            Assert.True(record.ShowWorldId);
            Assert.False(record.CanSave);
            // Three answers, in the order they are asked: the text, the photo's path and its
            // comment.
            s.Answer("alles gut", photo, "vorne");
            record.EditTextCommand.Execute(null);
            record.AddPhotoCommand.Execute(null);
            s.PumpALittle();
            record.MediaCommentCommand.Execute(record.Attachments.Single());
            record.WorldIdCommand.Execute(null);
            s.PumpALittle();
            s.Answer("W1");
            s.Tap("Manuelle Eingabe");
            // Saving needs the world id: CanSave turns true only once W1 has been entered.
            Assert.True(record.CanSave);
            Save(s, record);

            Assert.Equal(0, Records.PendingRecords);
            // Sending removed the record's working folder.
            Assert.Empty(Directory.GetDirectories(GlobalRecordService.WorkingDirectoryPath));
            var sent = Wait(s, Api.ObjectInfoByWorldId("W1")).TaskRecords.Single();
            Assert.Equal(("Prüfen", "alles gut"), (sent.TaskName, sent.Text));
            var attachment = sent.Attachments.Single();
            Assert.Equal("vorne", attachment.Comment);
            // The file is fetched over HTTP on a pool thread and must match the four bytes
            // written.
            var file = Task.Run(() => new HttpClient().GetByteArrayAsync(Api.FileUrl(attachment.Value))).Result;
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, file);
        }

        [Fact]
        public void LeavingUnsavedDropsTheFolder()
        {
            using var s = AppSession.Start();
            var general = Setup(s);
            var record = Open(s, general, "W1");
            Assert.False(record.ShowWorldId);
            // Opening the screen creates one working folder, and leaving without saving removes
            // it.
            Assert.Single(Directory.GetDirectories(GlobalRecordService.WorkingDirectoryPath));
            NavigationService.Instance.Pop();
            s.PumpALittle();
            Assert.Empty(Directory.GetDirectories(GlobalRecordService.WorkingDirectoryPath));
        }

        [Fact]
        public void WithoutPositionTheRecordStaysPendingUntilOneIsKnown()
        {
            using var s = AppSession.Start();
            var general = Setup(s);
            // With no known position, the record is saved but stays pending.
            LocationService.Instance.CurrentLatitude = null;
            LocationService.Instance.CurrentLongitude = null;
            Save(s, Open(s, general, "W1"));
            Assert.Equal(1, Records.PendingRecords);

            LocationService.Instance.CurrentLatitude = 52.5;
            LocationService.Instance.CurrentLongitude = 13.4;
            // Once a position is known, SendRecords sends the record with it, so the stored
            // latitude is 52.5.
            Records.SendRecords();
            s.Run(() => !Records.IsSending);
            Assert.Equal(0, Records.PendingRecords);
            Assert.Equal(52.5, Wait(s, Api.ObjectInfoByWorldId("W1")).TaskRecords.Single().Latitude);
        }

        [Fact]
        public void ServerRefusalDropsTheRecordWhileNoAnswerKeepsIt()
        {
            using var s = AppSession.Start();
            var general = Setup(s);
            // The server refuses an unknown world id, so the record is dropped and the error is
            // shown.
            Save(s, Open(s, general, "UNBEKANNT"));
            Assert.Equal(0, Records.PendingRecords);
            Assert.True(s.Printed("ALERT Es ist ein Fehler aufgetreten: Der Eintrag wurde nicht gefunden"));

            // When the server gives no answer, the record stays pending for a later try.
            ApiConfig.BaseUrl = "http://127.0.0.1:1";
            Save(s, Open(s, general, "W1"));
            Assert.Equal(1, Records.PendingRecords);
        }

        [Fact]
        public void SelectionForAnObjectListsOnlyTheTasksOfItsType()
        {
            using var s = AppSession.Start();
            Setup(s);
            NavigationService.Instance.Object(worldId: "W1");
            ObjectScreen(s).NewTaskRecordCommand.Execute(null);
            s.PumpALittle();
            // The selection page's selected tab holds the types view model. Its single section is
            // the object's type with only that type's task, leaving out the other type's, group
            // and general tasks.
            var types = (RecordTaskTasksTypesViewModel)Assert.IsType<RecordTaskSelectionView>(s.Top).SelectedItem.BindingContext;
            var section = types.Items.Single();
            Assert.Equal(("Palette", "Zählen"), (section.Title, section.Single().Title));

            types.ItemSelectedCommand.Execute(section.Single());
            s.PumpALittle();
            // The chosen task opens the record screen with the object's type and world id filled
            // in.
            Assert.Equal(("Zählen", "Palette", "W1"), (s.Model<RecordTaskViewModel>().TaskName, s.Model<RecordTaskViewModel>().TypeName, s.Model<RecordTaskViewModel>().WorldId));

            // The single list without filters has a section for each type, each group and the general tasks.
            var list = (RecordTaskTasksListViewModel)new RecordTaskSelectionListView().BindingContext;
            // Built directly and loaded with ReloadDataAsync. The sections run types first, then
            // groups, then the general tasks.
            Wait(s, list.ReloadDataAsync());
            Assert.Equal(new[] { "Kiste", "Palette", "Lager", "Allgemein" }, list.Items.Select(x => x.Title));
        }

        [Fact]
        public void LocationIsCreatedNamesNearbyPositionsAndIsDeleted()
        {
            using var s = AppSession.Start();
            NavigationService.Instance.Locations();
            s.PumpALittle();
            s.Model<LocationsViewModel>().NewLocationCommand.Execute(null);
            s.PumpALittle();
            var location = s.Model<LocationNewViewModel>();
            Assert.False(location.CanCreate);
            // Name and radius answers, taken in that order by the two commands.
            s.Answer("Büro", "300");
            location.NameCommand.Execute(null);
            location.RadiusCommand.Execute(null);
            s.PumpALittle();
            // A map click at 52.5° N, 13.4° E, converted to spherical Mercator as map positions
            // are, supplies the last missing value; CanCreate was false before name, radius and
            // position were set.
            location.MapClickedCommand.Execute(new MapInfo { WorldPosition = Mapsui.Projection.SphericalMercator.FromLonLat(13.4, 52.5) });
            location.CreateCommand.Execute(null);
            s.PumpALittle();
            Assert.IsType<LocationsView>(s.Top);

            Wait(s, Records.UpdateLocationList());
            // 52.501 is about 111 m north of the centre and gets the name; 52.51 is about 1.1 km
            // north and does not.
            Assert.Equal("Büro", Records.LocationNameForLatLong(52.501, 13.4));
            Assert.NotEqual("Büro", Records.LocationNameForLatLong(52.51, 13.4));

            var list = s.Model<LocationsViewModel>();
            // The list fills asynchronously, so the test waits for its one entry.
            s.Run(() => list.Items.Count == 1);
            list.ItemSelectedCommand.Execute(list.Items.Single());
            s.PumpALittle();
            s.Tap("Location löschen");
            // Deleted from the selected location's page, after which the server lists no
            // locations.
            Assert.True(s.Printed(": Die Location wurde gelöscht"));
            Assert.Empty(Wait(s, Api.LocationList()));
        }
    }
}
