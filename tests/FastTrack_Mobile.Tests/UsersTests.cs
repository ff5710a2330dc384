/*
 * Tests the user and user group screens: creating users and changing their fields, cancelled and
 * duplicate input, deletion, group membership, and how a group's task authorizations reach
 * GlobalRecordService's task lists. As in the other screen tests, the server is seeded through
 * FTApiService with the blocking Call. Screens are opened through NavigationService, prompts are
 * answered with Answer and buttons with Tap, and each command runs through Run. The logged-in
 * admin is user 1 and the Standard group is group 1; the tests use these ids directly.
 */
using System;
using System.Linq;
using CalneZa.View;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.Base;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// Blocks on the async server call run on the thread pool, so a failure surfaces here as an
        /// AggregateException.
        /// </summary>
        private static T Call<T>(Func<System.Threading.Tasks.Task<T>> call) => System.Threading.Tasks.Task.Run(call).Result;

        private static void Run(AppSession s, System.Windows.Input.ICommand command, object parameter = null)
        {
            command.Execute(parameter);
            s.PumpALittle();
        }

        /// <summary>
        /// Looks a row up by title in a flat list. First throws when no row matches.
        /// </summary>
        private static TextItemViewModel Row(ListViewModel model, string title) => model.Items.First(x => x.Title == title);

        [Fact]
        public void CreateUserAndChangeEachField()
        {
            using var s = AppSession.Start();
            NavigationService.Instance.Users();
            s.PumpALittle();
            var users = s.Model<UsersViewModel>();

            // Two answers for the two prompts of NewUserCommand: the login name, then the full
            // name, which shows as the row's subtitle.
            s.Answer("maria", "Maria Muster");
            Run(s, users.NewUserCommand);
            Assert.Equal("Maria Muster", Row(users, "maria").Subtitle);

            Run(s, users.ItemSelectedCommand, Row(users, "maria"));
            var user = s.Model<UserViewModel>();
            // A new user starts with the type Benutzer and is not authorized.
            Assert.Equal(("maria", "Benutzer", "Nicht berechtigt"), (user.Name, user.Type, user.Assignment));

            s.Answer("Maria Meier");
            Run(s, user.FullNameCommand);
            // Each choice command opens a button dialog, which the tap after Run answers.
            Run(s, user.TypeCommand);
            s.Tap("Admin");
            Run(s, user.GroupCommand);
            s.Tap("Standard");
            Run(s, user.AssignmentCommand);
            s.Tap("Berechtigt");
            Assert.Equal(("Maria Meier", "Admin", "Standard", "Berechtigt"), (user.FullName, user.Type, user.Group, user.Assignment));

            Run(s, user.PasswordCommand);
            // An alert confirms that the password was reset.
            s.Tap("Passwort zurücksetzen");
            Assert.True(s.Printed("ALERT : Das Passwort wurde auf den Standardwert zurückgesetzt"));

            // A user screen that could not load takes the type once the server answers again.
            var online = ApiConfig.BaseUrl;
            ApiConfig.BaseUrl = "http://127.0.0.1:9";
            // The user id comes from the FTApiUserInfo held as the row's value. The screen loads
            // while requests fail, and the URL is restored before the type is chosen.
            NavigationService.Instance.User(((FTApiUserInfo)Row(users, "maria").Value).UserId);
            s.PumpALittle();
            ApiConfig.BaseUrl = online;
            var unloaded = s.Model<UserViewModel>();
            Run(s, unloaded.TypeCommand);
            s.Tap("Benutzer");
            Assert.Equal("Benutzer", unloaded.Type);
        }

        [Fact]
        public void NewUserStopsOnCancelOrBlankAndReportsADuplicate()
        {
            using var s = AppSession.Start();
            NavigationService.Instance.Users();
            s.PumpALittle();
            var users = s.Model<UsersViewModel>();

            // Six answers for four runs. "!cancel" at the first prompt, an empty name, and
            // "!cancel" at the full name each stop without creating a user. The fourth run tries
            // the admin name again.
            s.Answer("!cancel", "", "karl", "!cancel", "admin", "Noch ein Admin");
            Run(s, users.NewUserCommand);
            Run(s, users.NewUserCommand);
            Run(s, users.NewUserCommand);
            Assert.Equal(new[] { "admin" }, s.Rows(users));
            // Only the third run reached the full-name prompt, so that prompt was printed exactly
            // once before the duplicate run.
            Assert.Single(s.Output.ToString().Split('\n'), x => x.StartsWith("PROMPT Personennamen"));
            Run(s, users.NewUserCommand);
            // The server refuses the duplicate, and the list still holds only admin.
            Assert.True(s.Printed("ALERT Es ist ein Fehler aufgetreten: Der Eintrag existiert bereits oder wird noch verwendet"));
            Assert.Equal(new[] { "admin" }, s.Rows(users));
        }

        [Fact]
        public void DeletingOneselfIsRefusedAnotherUserIsDeleted()
        {
            using var s = AppSession.Start();
            Call(() => FTApiService.Instance.UserNew("karl", "Karl Klein"));
            NavigationService.Instance.User(1);
            s.PumpALittle();
            // User 1 is the logged-in user, so deletion is refused with an alert and no
            // confirmation dialog opens.
            Run(s, s.Model<UserViewModel>().DeleteCommand);
            Assert.True(s.Printed("ALERT : Sie können sich nicht selbst löschen"));
            Assert.False(s.Page.HasModalView);

            NavigationService.Instance.Users();
            s.PumpALittle();
            var users = s.Model<UsersViewModel>();
            Run(s, users.ItemSelectedCommand, Row(users, "karl"));
            Run(s, s.Model<UserViewModel>().DeleteCommand);
            s.Tap("Benutzer löschen");
            // After the delete, the same UsersViewModel instance is back on top and no longer
            // lists the deleted user.
            Assert.Same(users, s.Model<UsersViewModel>());
            Assert.Equal(new[] { "admin" }, s.Rows(users));
        }

        [Fact]
        public void CreateGroupEditDescriptionAddUsersAndDelete()
        {
            using var s = AppSession.Start();
            Call(() => FTApiService.Instance.UserNew("karl", "Karl Klein"));
            NavigationService.Instance.UserGroups();
            s.PumpALittle();
            var groups = s.Model<UserGroupsViewModel>();
            s.Answer("Lager");
            Run(s, groups.NewUserGroupCommand);
            s.Answer("lager");
            Run(s, groups.NewUserGroupCommand);
            // A name that differs only in case is refused as already existing.
            Assert.True(s.Printed("ALERT Es ist ein Fehler aufgetreten: Der Eintrag existiert bereits"));
            Assert.Equal(new[] { "Standard", "Lager" }, s.Rows(groups));

            Run(s, groups.ItemSelectedCommand, Row(groups, "Lager"));
            var group = s.Model<UserGroupViewModel>();
            Assert.Equal(("Lager", "0 Benutzer", "0 Aufgaben", false), (group.Name, group.Users, group.Authorizations, group.DescriptionChanged));
            // Editing LocalDescription marks a change until UpdateDescriptionCommand saves it. The
            // new group is group 2 on the server.
            group.LocalDescription = "Reifenlager";
            Assert.True(group.DescriptionChanged);
            Run(s, group.UpdateDescriptionCommand);
            Assert.False(group.DescriptionChanged);
            Assert.Equal("Reifenlager", Call(() => FTApiService.Instance.UserGroupInfo(2)).Description);

            Run(s, group.UsersCommand);
            var members = s.Model<UserGroupUsersViewModel>();
            // AddUserCommand offers existing users as buttons, and NewUserCommand creates a user
            // straight into the group.
            Run(s, members.AddUserCommand);
            s.Tap("karl");
            s.Answer("eva", "Eva Ernst");
            Run(s, members.NewUserCommand);
            Assert.Equal(new[] { "karl", "eva" }, s.Rows(members));
            Run(s, members.AddUserCommand);
            // With both users already members, the add dialog offers only admin besides Abbrechen.
            Assert.Equal(new[] { "admin" }, Phone.Descendants(s.Page.ModalView).OfType<Xamarin.Forms.Button>().Select(x => x.Text).Except(new[] { "Abbrechen" }));
            s.Tap("Abbrechen");

            NavigationService.Instance.Pop();
            s.PumpALittle();
            // Back on the group screen the count shows both members.
            Assert.Equal("2 Benutzer", group.Users);
            Run(s, group.DeleteCommand);
            s.Tap("Nutzergruppe löschen");
            Assert.Equal(new[] { "Standard" }, s.Rows(s.Model<UserGroupsViewModel>()));
            // User 2 is the first user created in this test. Deleting the group leaves that user
            // without a group.
            Assert.Null(Call(() => FTApiService.Instance.UserInfo(2)).Group);
        }

        [Fact]
        public void AuthorizationsPerTaskAndAllReachTheGroupsTaskLists()
        {
            using var s = AppSession.Start();
            // One task per tab: a type task, a group task and a general task.
            var type = Call(() => FTApiService.Instance.ObjectTypeNew("Palette", false));
            var objectGroup = Call(() => FTApiService.Instance.ObjectGroupNew("Halle", type.TypeId));
            var count = Call(() => FTApiService.Instance.TaskNew("Zählen"));
            Call(() => FTApiService.Instance.TaskSetObjectType(count.TaskId, type.TypeId));
            var weigh = Call(() => FTApiService.Instance.TaskNew("Wiegen"));
            Call(() => FTApiService.Instance.TaskSetObjectGroup(weigh.TaskId, objectGroup.GroupId));
            Call(() => FTApiService.Instance.TaskNew("Prüfen"));

            // The asserts below show group 1's authorization changes in the task lists that
            // GlobalRecordService loads.
            NavigationService.Instance.UserGroup(1);
            s.PumpALittle();
            Run(s, s.Model<UserGroupViewModel>().AuthorizationsCommand);
            var tabs = (DSTabView)s.Top;
            var types = (UserGroupAuthorizationsTypesViewModel)tabs.SelectedItem.BindingContext;
            Assert.Equal("Palette", types.Items.Single().Title);
            var row = types.Items.Single().Single();
            Assert.Equal(("Zählen", "Keine Berechtigung"), (row.Title, row.Subtitle));

            // Read-only access puts the task in TaskListRead but not in TaskListWrite.
            Run(s, types.ItemSelectedCommand, row);
            s.Tap("Nur Lesen");
            Assert.Equal("Nur Lesen", types.Items.Single().Single().Subtitle);
            UpdateTaskList(s);
            Assert.Equal(new[] { "Zählen" }, GlobalRecordService.Instance.TaskListRead.Select(x => x.Name));
            Assert.Empty(GlobalRecordService.Instance.TaskListWrite);

            Phone.Tap(tabs, "Allgemein");
            s.PumpALittle();
            var general = (UserGroupAuthorizationsAllViewModel)tabs.SelectedItem.BindingContext;
            Assert.Equal(new[] { "Prüfen" }, s.Rows(general));
            // The tab option that authorizes all tasks gives each of them read and write access,
            // so all three end up in TaskListWrite.
            tabs.SelectedItem.Options.First(x => x.Title == "Alle Aufgaben authorisieren").Selected();
            s.PumpALittle();
            Assert.Equal("Lesen und Schreiben", general.Items.Single().Subtitle);
            UpdateTaskList(s);
            Assert.Equal(3, GlobalRecordService.Instance.TaskListWrite.Count);

            Phone.Tap(tabs, "Objektgruppen");
            s.PumpALittle();
            var byGroup = (UserGroupAuthorizationsGroupsViewModel)tabs.SelectedItem.BindingContext;
            Assert.Equal(("Halle", "Lesen und Schreiben"), (byGroup.Items.Single().Title, byGroup.Items.Single().Single().Subtitle));
            Run(s, byGroup.ItemSelectedCommand, byGroup.Items.Single().Single());
            // Taking the group task's access away removes it from TaskListWrite, and TaskListRead
            // holds only the other two tasks.
            s.Tap("Keine Berechtigung");
            UpdateTaskList(s);
            Assert.Equal(new[] { "Prüfen", "Zählen" }, GlobalRecordService.Instance.TaskListRead.Select(x => x.Name).OrderBy(x => x));
            Assert.DoesNotContain("Wiegen", GlobalRecordService.Instance.TaskListWrite.Select(x => x.Name));

            // The option that deauthorizes all tasks leaves TaskListRead empty.
            tabs.SelectedItem.Options.First(x => x.Title == "Alle Aufgaben deauthorisieren").Selected();
            s.PumpALittle();
            UpdateTaskList(s);
            Assert.Empty(GlobalRecordService.Instance.TaskListRead);
        }

        /// <summary>
        /// Starts the update, then lets the session run until its task completes, so the lists are
        /// read only after the update has finished.
        /// </summary>
        private static void UpdateTaskList(AppSession s)
        {
            var update = GlobalRecordService.Instance.UpdateTaskList();
            s.Run(() => update.IsCompleted);
        }
    }
}
