/*
 * Drives the object-group screens end to end through an AppSession. Types, groups and objects are
 * created straight on the server through FTApiService. The groups list is then opened through
 * NavigationService, and the tests run its view-model commands and tap dialog options by their
 * text. Dialog steps sit between Exec and Settle, both brought in from ObjectTypeTests, and
 * s.Answer is set before a command that asks for text. Results are checked three ways: the list
 * rows, the alerts the session printed, and fresh server calls made with Call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using Xunit;
using static FastTrack_Mobile.Tests.ObjectTypeTests;

namespace FastTrack_Mobile.Tests
{
    public class ObjectGroupTests
    {
        /// <summary>Runs a server call on the app's main thread and waits for its answer.</summary>
        internal static T Call<T>(AppSession s, Func<Task<T>> call)
        {
            var task = call();
            s.Run(() => task.IsCompleted);
            return task.Result;
        }

        private static long NewType(AppSession s, string name) => Call(s, () => FTApiService.Instance.ObjectTypeNew(name, true)).TypeId;

        private static long NewGroup(AppSession s, string name, long typeId) => Call(s, () => FTApiService.Instance.ObjectGroupNew(name, typeId)).GroupId;

        private static void NewObject(AppSession s, string name, long typeId, long groupId) =>
            Call(s, () => FTApiService.Instance.ObjectNew(name, typeId, groupId, null, null, null, null, null));

        /// <summary>
        /// Opens the groups list and pumps briefly so the new page and its view model are in place
        /// before s.Model reads them.
        /// </summary>
        private static ObjectGroupsViewModel OpenGroups(AppSession s)
        {
            NavigationService.Instance.ObjectGroups();
            s.PumpALittle();
            return s.Model<ObjectGroupsViewModel>();
        }

        /// <summary>
        /// Opens the options of the group with this exact title (Single throws if none or several
        /// match) and taps one option by its text. Any later dialog the option opens is answered by
        /// the caller after Choose returns.
        /// </summary>
        private static void Choose(AppSession s, ObjectGroupsViewModel groups, string group, string option)
        {
            var item = groups.Items.Single(x => x.Title == group);
            Exec(s, groups.ItemOptionsCommand, item);
            s.Tap(option);
            Settle(s, groups.ItemOptionsCommand, item);
        }

        [Fact]
        public void CreateLinkUnlinkMoveAndDeleteGroups()
        {
            using var s = AppSession.Start();
            long storage = NewType(s, "Lager");
            NewType(s, "Regal");
            var groups = OpenGroups(s);
            // The fourth entry repeats Halle A, yet the list afterwards holds it once, so a
            // duplicate name yields no second group. Rows come out as Lager groups before the
            // Regal group.
            foreach (var (type, name) in new[] { ("Lager", "Halle A"), ("Lager", "Halle B"), ("Regal", "Regal 1"), ("Lager", "Halle A") })
            {
                // The name answer is set before the command asks for it; the type is then picked
                // by tapping its name.
                s.Answer(name);
                Exec(s, groups.NewObjectGroupCommand);
                s.Tap(type);
                Settle(s, groups.NewObjectGroupCommand);
            }
            Assert.Equal(new[] { "Halle A", "Halle B", "Regal 1" }, s.Rows(groups));

            // Items[0] is Halle A. Linking Regal 1 to it then shows from both sides: as a link of
            // Halle A and as a linking group of Regal 1, which is Items[2].
            groups.ItemSelectedCommand.Execute(groups.Items[0]);
            s.PumpALittle();
            var hallA = s.Model<ObjectGroupViewModel>();
            Exec(s, hallA.AddLinkCommand);
            s.Tap("Regal 1");
            Settle(s, hallA.AddLinkCommand);
            Assert.Equal("Regal 1", hallA.Links.Single().Name);
            s.App.GoBack();
            s.PumpALittle();
            groups.ItemSelectedCommand.Execute(groups.Items[2]);
            s.PumpALittle();
            Assert.Equal("Halle A", s.Model<ObjectGroupViewModel>().LinkingObjectGroups.Single().Name);
            s.App.GoBack();
            s.PumpALittle();
            groups.ItemSelectedCommand.Execute(groups.Items[0]);
            s.PumpALittle();
            hallA = s.Model<ObjectGroupViewModel>();
            var link = hallA.Links.Single();
            // Removal needs the confirmation option tapped before Settle; afterwards the reopened
            // view's Links is empty.
            Exec(s, hallA.RemoveLinkCommand, link);
            s.Tap("Verknüpfung löschen");
            Settle(s, hallA.RemoveLinkCommand, link);
            Assert.Empty(hallA.Links);
            s.App.GoBack();
            s.PumpALittle();

            // The row's value carries the group id, which is used to add two objects to Halle A
            // straight on the server so that the move has something to move.
            long hallAId = ((FTApiObjectGroupShort)groups.Items[0].Value).GroupId;
            NewObject(s, "Satz 1", storage, hallAId);
            NewObject(s, "Satz 2", storage, hallAId);
            Choose(s, groups, "Halle A", "Alle Objekte verschieben");
            s.Tap("Halle B");
            // The move ends with a success alert some time after the taps, so the session is
            // pumped until that alert is printed and the app is idle. The server then counts no
            // objects left in Halle A.
            s.Run(() => s.Printed("Vorgang erfolgreich") && s.Idle);
            Assert.True(s.Printed("ALERT Alle Objekte der Gruppe Halle A wurden in die Gruppe Halle B verschoben.: Vorgang erfolgreich"));
            Assert.Equal(0, Call(s, () => FTApiService.Instance.ObjectGroupInfo(hallAId, -1, -1)).ObjectCount);

            // A group that still holds objects stays.
            Choose(s, groups, "Halle B", "Objektgruppe löschen");
            Assert.True(s.Printed("ALERT : Beim Abruf der Daten ist ein Fehler aufgetreten"));
            // Halle A is empty after the move, so its deletion goes through and its row leaves the
            // list, while Halle B stays.
            Choose(s, groups, "Halle A", "Objektgruppe löschen");
            Assert.True(s.Printed("ALERT : Die Objektgruppe wurde gelöscht"));
            Assert.Equal(new[] { "Halle B", "Regal 1" }, s.Rows(groups));
        }

        [Fact]
        public void GroupsAreSortedByTypeThenName()
        {
            using var s = AppSession.Start();
            // Types are created B before A, so creation order cannot explain the result. The
            // groups sort by type name first (m under A-Typ) and then by group name within a type
            // (a before z under B-Typ).
            long b = NewType(s, "B-Typ"), a = NewType(s, "A-Typ");
            NewGroup(s, "z", b);
            NewGroup(s, "a", b);
            NewGroup(s, "m", a);
            var groups = OpenGroups(s);
            Assert.Equal(new[] { "m", "a", "z" }, s.Rows(groups));
            Assert.Equal(new[] { "A-Typ", "B-Typ", "B-Typ" }, groups.Items.Select(x => x.Subtitle));
        }

        [Fact]
        public void ObjectsOfAGroupAreListedPageByPage()
        {
            using var s = AppSession.Start();
            long type = NewType(s, "Lager");
            long group = NewGroup(s, "Halle", type);
            // PageSize + 3 objects cannot fit on one page, so the list only holds all of them if
            // further pages are loaded. They must come out in the order they were created.
            int count = ObjectGroupObjectsViewModel.PageSize + 3;
            for (int i = 0; i < count; i++)
                NewObject(s, "Objekt " + i, type, group);

            var groups = OpenGroups(s);
            groups.ItemSelectedCommand.Execute(groups.Items[0]);
            s.PumpALittle();
            s.Model<ObjectGroupViewModel>().ObjectsCommand.Execute(null);
            s.PumpALittle();

            var objects = s.Model<ObjectGroupObjectsViewModel>();
            // The objects page is titled with the group's name, and every row's subtitle is the
            // name of its type.
            Assert.Equal("Halle", s.Top.Title);
            Assert.Equal(Enumerable.Range(0, count).Select(i => "Objekt " + i), s.Rows(objects));
            Assert.All(objects.Items, x => Assert.Equal("Lager", x.Subtitle));
        }
    }
}
