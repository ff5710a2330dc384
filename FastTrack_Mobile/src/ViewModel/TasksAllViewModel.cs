/*
 * Lists the tasks that have neither a type nor a group, opens one when it is selected, lets admins
 * delete one and creates new ones by name. Task data comes from the TasksViewModel passed to the
 * constructor. Creating and deleting go through FTApiService, with the app's loading overlay shown
 * around those calls. After either change the provider is called with GetTasks(true) and then
 * ReloadData, so the list is rebuilt through OnReload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel.Base;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;

namespace FastTrack_Mobile.ViewModel
{
    public class TasksAllViewModel : ListViewModel
    {
        #region provider

        /// <summary>
        /// Source of the task list for OnReload, the duplicate check in NewTask and the refresh
        /// after a create or delete.
        /// </summary>
        private TasksViewModel TasksProvider { get; set; }

        #endregion

        #region properties


        #endregion

        #region commands

        public IDSAsyncCommand NewTaskCommand { get; set; }

        #endregion

        #region ctor

        public TasksAllViewModel(TasksViewModel tasks)
        {
            TasksProvider = tasks;

            // add commands
            this.NewTaskCommand = new DSAsyncCommand(NewTask);
        }

        #endregion

        #region methods

        /// <summary>
        /// A null result from the provider yields an empty list rather than an error; tasks that
        /// have a type or a group are left out.
        /// </summary>
        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            var result = new List<TextItemViewModel>();

            // try to get tasks
            var tasks = await this.TasksProvider.GetTasks();

            // success?
            if (tasks != null)
            {
                // add tasks
                foreach (var task in tasks)
                {
                    // check type
                    if (task.Type == null && task.Group == null)
                    {
                        result.Add(new TextItemViewModel(task)
                        {
                            TitleFunc = val => (val as FTApiTaskShort)?.Name,
                            SubtitleFunc = val =>
                            {
                                var t = val as FTApiTaskShort;
                                var subtitle = "";

                                if (t.Group != null)
                                {
                                    subtitle += t.Group.Name + " ";
                                }

                                if (t.Type != null)
                                {
                                    subtitle += t.Type.Name;
                                }

                                return subtitle;
                            },
                            HasOptions = (App.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN
                        });
                    }
                }
            }

            // return result
            return result;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            NavigationService.Instance.Task((item.Value as FTApiTaskShort).TaskId);
        }

        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            var task = item.Value as FTApiTaskShort;

            var delete = "Aufgabe löschen";

            // The only destructive choice is the delete label, and it is matched by string
            // equality, so the compared text must stay identical to the button text.
            var action = await DSAlertView.ShowActionAlertAsync(task.Name, "Abbrechen", null, delete);

            if (action == delete)
            {
                await (App.Current as App).ShowLoading();

                var ok = await FTApiService.Instance.TaskDelete(task.TaskId);

                // Comparing with true keeps this branch working if the service returns a nullable
                // result; anything other than true is reported as an error.
                if (ok == true)
                {
                    UserDialogs.Instance.Alert("Die Aufgabe wurde gelöscht");
                }
                else
                {
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }

                await (App.Current as App).HideLoading();

                // Runs after success and after failure alike; the provider call is awaited before
                // ReloadData so the rebuilt list uses the refreshed data.
                await this.TasksProvider.GetTasks(true);
                ReloadData();
            }
        }

        private async Task NewTask()
        {
            // async running
            await (App.Current as App).ShowLoading();

            var existingTasks = await this.TasksProvider.GetTasks();

            // async end
            await (App.Current as App).HideLoading();

            // If the existing tasks cannot be loaded, the command ends without prompting or
            // showing any message.
            if (existingTasks != null)
            {
                // prompt for name
                var pResult = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    InputType = InputType.Name,
                    OkText = "Aufgabe anlegen",
                    CancelText = "Abbrechen",
                    Title = "Name eingeben"
                });

                // Cancelling, or entering only whitespace, ends the command; the entered text is
                // not trimmed before use.
                if (pResult.Ok && !String.IsNullOrWhiteSpace(pResult.Text))
                {
                    // The duplicate check looks only at tasks with no type and no group, and
                    // Equals is case-sensitive. For example, if "Einkauf" exists, entering
                    // "Einkauf" does nothing and shows no message, while "einkauf" creates a new
                    // task.
                    if (!existingTasks.Where(x => x.Type == null && x.Group == null && x.Name.Equals(pResult.Text)).Any())
                    {
                        await (App.Current as App).ShowLoading();

                        var newTask = await FTApiService.Instance.TaskNew(pResult.Text);

                        await (App.Current as App).HideLoading();

                        // success
                        if (newTask != null)
                        {
                            UserDialogs.Instance.Alert("Die Aufgabe wurde erfolgreich angelegt", newTask.Name);

                            await this.TasksProvider.GetTasks(true);
                            ReloadData();
                        }
                        // error
                        else
                        {
                            // On failure the service's last error is shown as a German
                            // description, and the list is not refreshed.
                            UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Es ist ein Fehler aufgetreten");
                        }
                    }
                }
            }
        }

        #endregion
    }
}
