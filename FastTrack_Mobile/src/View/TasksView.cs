/*
 * Builds the task overview as three list tabs, grouped by object type, grouped by object group,
 * and general, all created from one shared TasksViewModel. When the current user's type is
 * TYPE_ADMIN, each tab gets an option item bound to its view model's NewTaskCommand. A left
 * accessory item with the home image is set with Selected pointing at
 * NavigationService.Instance.Main.
 */
using System;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    public class TasksView : DSTabView
    {
        public TasksView()
        {
            Title = "Aufgaben";
            TasksViewModel tasksViewModel = new TasksViewModel();
            var typesView = new GroupedTextCellListView()
            {
                Title = "Objekttypen",
                BindingContext = new TasksTypesViewModel(tasksViewModel),
            };
            // If no user is set, the null-conditional makes the comparison false, so no create
            // option is added.
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                // The command comes from an as-cast, so it is null if the binding context is not a
                // TasksTypesViewModel.
                typesView.Options.Add(new DSOptionItem()
                {
                    Title = "Neue Aufgabe für Objekttyp",
                    Command = (typesView.BindingContext as TasksTypesViewModel)?.NewTaskCommand,
                });
            }
            var groupsView = new GroupedTextCellListView()
            {
                Title = "Objektgruppen",
                BindingContext = new TasksGroupsViewModel(tasksViewModel)
            };
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                groupsView.Options.Add(new DSOptionItem()
                {
                    Title = "Neue Aufgabe für Objektgruppe",
                    Command = (groupsView.BindingContext as TasksGroupsViewModel)?.NewTaskCommand,
                });
            }
            var allView = new TextCellListView()
            {
                Title = "Allgemein",
                BindingContext = new TasksAllViewModel(tasksViewModel),
            };
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                allView.Options.Add(new DSOptionItem()
                {
                    Title = "Neue allgemeine Aufgabe",
                    Command = (allView.BindingContext as TasksAllViewModel)?.NewTaskCommand,
                });
            }
            // The argument order sets the tab order: types, groups, then general.
            SetItems(typesView, groupsView, allView);

            LeftAccessoryItem = new DSOptionItem()
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main,
            };
        }
    }
}
