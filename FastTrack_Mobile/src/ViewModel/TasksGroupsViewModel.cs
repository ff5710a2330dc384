/*
 * Builds the grouped task list for the view and its task commands. Tasks from the TasksViewModel
 * are bucketed by object group into group and text item view models. Selecting a task navigates to
 * it. The options action, enabled only for admin users, offers deletion. The new-task command asks
 * for an object group and a name, creates the task and assigns it to that group. After a delete or
 * a create, the provider is called with GetTasks(true) before ReloadData rebuilds the list.
 */
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class TasksGroupsViewModel : GroupListViewModel
    {
        TasksViewModel TasksProvider { get; set; }
        public IDSAsyncCommand NewTaskCommand { get; set; }

        /// <summary>
        /// The given TasksViewModel is kept as the single source of tasks for reloading, deleting
        /// and creating.
        /// </summary>
        public TasksGroupsViewModel(TasksViewModel tasks)
        {
            TasksProvider = tasks;
            NewTaskCommand = new DSAsyncCommand(NewTask);
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);

            var tasks = await this.TasksProvider.GetTasks(false);

            if (tasks != null)
            {
                // Tasks without a Group are dropped. The second orderby replaces the first as the
                // primary key, and because LINQ sorting is stable, groups end up ordered by group
                // name, with ties kept in order of their first task's name.
                var listOfGroups = from x in tasks
                          where x.Group != null
                          group x by x.Group.GroupId into newGroup
                          orderby newGroup
                                .First()
                                .Name
                          orderby newGroup
                                .First()
                                .Group.Name
                          select newGroup;

                var itemGroups = new List<GroupItemViewModel<TextItemViewModel>>();

                foreach (var group in listOfGroups)
                {
                    // The group title is read from the first item's task, so a group must hold at
                    // least one item, which the grouping guarantees.
                    var groupItemViewModel = new GroupItemViewModel<TextItemViewModel>()
                    {
                        TitleFunc = (objects) => ((objects as IEnumerable<TextItemViewModel>).First().Value as FTApiTaskShort).Group.Name
                    };

                    foreach (var task in group)
                    {
                        // Options are offered only when the current user's Type equals the admin
                        // type; with no current user, HasOptions is false.
                        groupItemViewModel.Add(new TextItemViewModel(task)
                        {
                            TitleFunc = (val) => (val as FTApiTaskShort)?.Name,
                            HasOptions = (Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN
                        });
                    }

                    itemGroups.Add(groupItemViewModel);
                }

                // Groups are appended after whatever base.OnReload put into the list.
                items.AddRange(itemGroups);
            }
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // Assumes the item wraps an FTApiTaskShort; its TaskId selects the task page.
            NavigationService.Instance.Task((item.Value as FTApiTaskShort).TaskId);
        }

        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            FTApiTaskShort task = item.Value as FTApiTaskShort;

            string[] items = new[] { "Aufgabe löschen" };
            var selectedOption = await DSAlertView.ShowActionAlertAsync(task.Name, "Abbrechen", null, items);

            // Cancelling or dismissing returns a value outside the options, so nothing is deleted.
            if (items.Contains(selectedOption))
            {
                await (Application.Current as App).ShowLoading();

                var delete = await FTApiService.Instance.TaskDelete(task.TaskId);

                // Any result other than true, including false, shows the error alert.
                if (delete == true) UserDialogs.Instance.Alert("Die Aufgabe wurde gelöscht");
                else UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                await (Application.Current as App).HideLoading();

                // The refetch and reload run whether or not the delete succeeded.
                await this.TasksProvider.GetTasks(true);
                ReloadData();
            }
        }

        private async Task NewTask()
        {
            await (Application.Current as App).ShowLoading();
            var existingTasks = await this.TasksProvider.GetTasks(false);
            var objectGroups = await FTApiService.Instance.ObjectGroupList();
            await (Application.Current as App).HideLoading();

            // If either fetch fails (returns null), the command ends silently after hiding the
            // loader.
            if (existingTasks != null && objectGroups != null)
            {
                var allItems = objectGroups
                            .Select(x => x.Name)
                            .ToArray();

                var selectedObjectGroupName = await DSAlertView.ShowActionAlertAsync("Objektgruppe auswählen", "Abbrechen", null, allItems);
                // Matches by name, taking the first match if names repeat; cancelling yields null
                // and ends the command.
                var selectedObjectGroup = objectGroups.Where(x => x.Name.Equals(selectedObjectGroupName)).FirstOrDefault();

                if (selectedObjectGroup != null)
                {
                    var pResult = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                    {
                        InputType = InputType.Name,
                        OkText = "Aufgabe anlegen",
                        CancelText = "Abbrechen",
                        Title = "Name eingeben"
                    });

                    // A name that already exists in the chosen group is rejected silently. The
                    // check is exact and case-sensitive, so "Check" blocks "Check" but not
                    // "check", and the same name in another group is allowed.
                    if (pResult.Ok && !string.IsNullOrWhiteSpace(pResult.Text) && !existingTasks.Where(x => x.Group != null && x.Group.GroupId == selectedObjectGroup.GroupId && x.Name.Equals(pResult.Text)).Any())
                    {
                        await (Application.Current as App).ShowLoading();

                        var newTask = await FTApiService.Instance.TaskNew(pResult.Text);
                        // Group assignment is attempted only if creation returned a task;
                        // otherwise success stays null.
                        var success = newTask != null ? await FTApiService.Instance.TaskSetObjectGroup(newTask.TaskId, selectedObjectGroup.GroupId) : null;

                        await (Application.Current as App).HideLoading();

                        // If creation succeeds but assignment fails, the error is shown and the
                        // list is not refreshed.
                        if (newTask != null && success == true)
                        {
                            UserDialogs.Instance.Alert("Die Aufgabe wurde erfolgreich angelegt", newTask.Name);
                            await this.TasksProvider.GetTasks(true);

                            ReloadData();

                        }
                        else UsersViewModel.AlertLastError();
                    }
                }
            }
        }
    }
}
