/*
 * Tests the task and activity screens: creating tasks under the type, group and general tabs,
 * deleting a task, the task picker of an activity, a task list that fails, and refused duplicate
 * names. Test data is created on the server through FTApiService, and Call blocks on each async
 * call. The screens are then opened through NavigationService and driven by commands, with Answer
 * for text prompts and Tap for buttons. The results are read from the view models and again from
 * the server, to check that each change reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneZa.View;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.Base;
using FastTrack_Mobile.ViewModel.SelectTaskViewModels;
using StandIns;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class TasksTests
    {
        /// <summary>
        /// Runs the async call on the thread pool and blocks on Result, so the server data exists
        /// before any screen opens. A failing call throws an AggregateException here.
        /// </summary>
        private static T Call<T>(Func<System.Threading.Tasks.Task<T>> call) => System.Threading.Tasks.Task.Run(call).Result;

        /// <summary>
        /// Executes the command, then pumps the session so the asserts that follow see the outcome
        /// of the command.
        /// </summary>
        private static void Run(AppSession s, System.Windows.Input.ICommand command, object parameter = null)
        {
            command.Execute(parameter);
            s.PumpALittle();
        }

        /// <summary>
        /// Opens the task screen's tab of that title and answers its view model.
        /// </summary>
        private static T Tab<T>(AppSession s, string title) where T : class
        {
            s.Tap(title);
            // The cast gives null when the top view is no DSTabView, and reading SelectedItem then
            // throws NullReferenceException.
            return (s.Top as DSTabView).SelectedItem.BindingContext as T;
        }

        /// <summary>
        /// Each group becomes "Title: child, child". For example, a Container group that holds
        /// Sichtprüfung gives "Container: Sichtprüfung", so a whole tab compares as one list of
        /// strings.
        /// </summary>
        private static List<string> Sections(GroupListViewModel model) =>
            model.Items.Select(g => g.Title + ": " + string.Join(", ", g.Select(x => x.Title))).ToList();

        /// <summary>
        /// Searches the rows of every group. First throws InvalidOperationException when no row has
        /// the title.
        /// </summary>
        private static TextItemViewModel Row(GroupListViewModel model, string title) => model.Items.SelectMany(g => g).First(x => x.Title == title);

        /// <summary>
        /// The object type "Container" with the group "Lager Nord", and the type "Fahrzeug".
        /// </summary>
        private static (long container, long fahrzeug, long lager) Catalog()
        {
            // Both types are created with true as the second argument. The group is made for the
            // container type only, so Fahrzeug has no group.
            var container = Call(() => FTApiService.Instance.ObjectTypeNew("Container", true)).TypeId;
            var fahrzeug = Call(() => FTApiService.Instance.ObjectTypeNew("Fahrzeug", true)).TypeId;
            return (container, fahrzeug, Call(() => FTApiService.Instance.ObjectGroupNew("Lager Nord", container)).GroupId);
        }

        private static long TypeTask(string name, long typeId)
        {
            // Creates the task, then binds it to the type with a second server call, and returns
            // the new task id.
            var task = Call(() => FTApiService.Instance.TaskNew(name));
            Call(() => FTApiService.Instance.TaskSetObjectType(task.TaskId, typeId));
            return task.TaskId;
        }

        [Fact]
        public void EachKindOfTaskIsCreatedUnderItsTab()
        {
            using var s = AppSession.Start();
            Catalog();
            NavigationService.Instance.Tasks();
            s.PumpALittle();

            var types = Tab<TasksTypesViewModel>(s, "Objekttypen");
            // The name is queued before the command because NewTaskCommand prompts for it. The tap
            // that follows chooses the type or group the task is created under.
            s.Answer("Sichtprüfung");
            Run(s, types.NewTaskCommand);
            s.Tap("Fahrzeug");
            Assert.Equal(new[] { "Fahrzeug: Sichtprüfung" }, Sections(types));

            var groups = Tab<TasksGroupsViewModel>(s, "Objektgruppen");
            s.Answer("Tür öffnen");
            Run(s, groups.NewTaskCommand);
            s.Tap("Lager Nord");
            Assert.Equal(new[] { "Lager Nord: Tür öffnen" }, Sections(groups));

            var all = Tab<TasksAllViewModel>(s, "Allgemein");
            s.Answer("Inventur");
            Run(s, all.NewTaskCommand);
            // A general task needs no second choice, so no tap follows here.
            Assert.Equal(new[] { "Inventur" }, s.Rows(all));

            var server = Call(() => FTApiService.Instance.TaskListFull());
            Assert.Equal("Fahrzeug", server.Single(x => x.Name == "Sichtprüfung").Type.Name);
            // The server holds three tasks, one per tab, and the type task carries the type that
            // was tapped.
            Assert.Equal(3, server.Count);
        }

        [Fact]
        public void TypeTaskIsDeletedAndDetailShowsItsType()
        {
            using var s = AppSession.Start();
            var (container, fahrzeug, _) = Catalog();
            TypeTask("Sichtprüfung", container);
            TypeTask("Reinigung", fahrzeug);
            NavigationService.Instance.Tasks();
            s.PumpALittle();
            var types = Tab<TasksTypesViewModel>(s, "Objekttypen");
            Assert.Equal(new[] { "Container: Sichtprüfung", "Fahrzeug: Reinigung" }, Sections(types));

            // With a row as its parameter, ItemOptionsCommand opens the options in which the
            // delete action is tapped. Afterwards the tab and the server list both lose the task.
            Run(s, types.ItemOptionsCommand, Row(types, "Reinigung"));
            s.Tap("Aufgabe löschen");
            Assert.True(s.Printed("ALERT : Die Aufgabe wurde gelöscht"));
            Assert.Equal(new[] { "Container: Sichtprüfung" }, Sections(types));
            Assert.Single(Call(() => FTApiService.Instance.TaskListFull()));

            Run(s, types.ItemSelectedCommand, Row(types, "Sichtprüfung"));
            var task = s.Model<TaskViewModel>();
            // A type task shows its type and has no group.
            Assert.Equal(("Sichtprüfung", true, "Container", false), (task.TaskName, task.HasType, task.TypeName, task.HasGroup));
        }

        [Fact]
        public void ActivityGetsStartingAndEndingTasksThroughThePicker()
        {
            using var s = AppSession.Start();
            var (container, _, _) = Catalog();
            TypeTask("Sichtprüfung", container);
            Call(() => FTApiService.Instance.TaskNew("Inventur"));
            NavigationService.Instance.Activities();
            s.PumpALittle();
            var activities = s.Model<ActivitiesViewModel>();
            s.Answer("Lieferung");
            Run(s, activities.NewActivityCommand);
            Run(s, activities.ItemSelectedCommand, activities.Items.Single(x => x.Title == "Lieferung"));
            var activity = s.Model<ActivityViewModel>();
            Assert.Equal("Lieferung", activity.Name);

            s.Tap("Starttask hinzufügen");
            // Cancelling the picker must close the modal without adding a starting task.
            s.Tap("Abbrechen");
            Assert.False(s.Page.HasModalView);
            Assert.Empty(activity.StartingTasks);

            s.Tap("Starttask hinzufügen");
            // The picker is shown as a modal. Its list view model is found through the binding
            // contexts of the modal's descendants, matched by type.
            var picked = Phone.Descendants(s.Page.ModalView).Select(x => x.BindingContext).OfType<SelectTaskTypesViewModel>().First();
            Run(s, picked.ItemSelectedCommand, Row(picked, "Sichtprüfung"));
            s.Tap("Endtask hinzufügen");
            // For the ending task the Allgemein tab of the picker is chosen before a task is
            // picked from it.
            s.Tap("Allgemein");
            var general = Phone.Descendants(s.Page.ModalView).Select(x => x.BindingContext).OfType<SelectTaskAllViewModel>().First();
            Run(s, general.ItemSelectedCommand, general.Items.Single(x => x.Title == "Inventur"));
            Assert.Equal(("Sichtprüfung", "Inventur"), (activity.StartingTasks.Single().Name, activity.EndingTasks.Single().Name));

            // Removal needs the Entfernen confirmation. The server's activity then has no starting
            // task but keeps its ending task.
            Run(s, activity.RemoveStartingTaskCommand, activity.StartingTasks[0]);
            s.Tap("Entfernen");
            var server = Call(() => FTApiService.Instance.ActivityList()).Single();
            Assert.Equal((0, "Inventur"), (server.StartingTasks.Count, server.EndingTasks.Single().Name));
            Assert.Empty(activity.StartingTasks);

            // Deleting from the list stays on the list, which loads again.
            NavigationService.Instance.Pop();
            // The only activity is deleted through its options. The activities view stays on top
            // and its list is empty.
            Run(s, activities.ItemOptionsCommand, activities.Items.Single());
            s.Tap("Activity löschen");
            Assert.IsType<ActivitiesView>(s.Top);
            Assert.Empty(activities.Items);
        }

        [Fact]
        public void NoGroupTaskIsOfferedWithoutTheTaskList()
        {
            using var s = AppSession.Start();
            Catalog();
            // The working base URL is kept so that Reconnecting can put it back. Meanwhile
            // ApiConfig.BaseUrl points at an address on which the requests fail.
            var online = ApiConfig.BaseUrl;
            ApiConfig.BaseUrl = "http://127.0.0.1:9";
            NavigationService.Instance.Tasks();
            s.PumpALittle();
            var groups = Tab<TasksGroupsViewModel>(s, "Objektgruppen");

            // The task list fails once more; the groups that follow load.
            StandInConsole.Out = new Reconnecting(online);
            Run(s, groups.NewTaskCommand);
            // The session's own writer is restored, so that later Printed checks see the lines
            // again.
            StandInConsole.Out = s.Output;
            // While the task list is missing, no picker opens and no task is created on the
            // server.
            Assert.False(s.Page.HasModalView);
            Assert.Empty(Call(() => FTApiService.Instance.TaskListFull()));
        }

        /// <summary>
        /// The console the dialogs print to; the server answers again from the next printed line on.
        /// </summary>
        private sealed class Reconnecting : System.IO.StringWriter
        {
            /// <summary>
            /// The base URL that is put back on the first WriteLine.
            /// </summary>
            private readonly string url;
            public Reconnecting(string url) => this.url = url;
            /// <summary>
            /// This WriteLine overload only restores the URL and never writes the value, so lines
            /// printed through it are not captured.
            /// </summary>
            public override void WriteLine(string value) => ApiConfig.BaseUrl = url;
        }

        [Fact]
        public void ExistingNamesAreRefused()
        {
            using var s = AppSession.Start();
            var (container, _, _) = Catalog();
            TypeTask("Sichtprüfung", container);
            NavigationService.Instance.Tasks();
            s.PumpALittle();
            var types = Tab<TasksTypesViewModel>(s, "Objekttypen");

            // The same name in the same type is refused; in another type it is a new task.
            s.Answer("Sichtprüfung", "Sichtprüfung");
            // Two names are queued, one for each run of the command below.
            Run(s, types.NewTaskCommand);
            s.Tap("Container");
            Run(s, types.NewTaskCommand);
            s.Tap("Fahrzeug");
            Assert.Equal(new[] { "Container: Sichtprüfung", "Fahrzeug: Sichtprüfung" }, Sections(types));

            NavigationService.Instance.Activities();
            s.PumpALittle();
            var activities = s.Model<ActivitiesViewModel>();
            // Entering the same activity name twice leaves a single activity on the server.
            s.Answer("Lieferung", "Lieferung");
            Run(s, activities.NewActivityCommand);
            Run(s, activities.NewActivityCommand);
            Assert.Single(Call(() => FTApiService.Instance.ActivityList()));
        }
    }
}
