using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The tasks of object types, one section per type. Opening a task and the admins' delete
    /// option work as on the object-group tab, so they are taken from it; the sections and the
    /// create command are by object type.
    /// </summary>
    public class TasksTypesViewModel : TasksGroupsViewModel
    {
        TasksViewModel TasksProvider { get; set; }

        public TasksTypesViewModel(TasksViewModel tasks) : base(tasks)
        {
            TasksProvider = tasks;
            NewTaskCommand = new DSAsyncCommand(NewTask);
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            // The object-group sections of the base are not wanted here.
            var tasks = await TasksProvider.GetTasks(false);
            items.AddRange(TasksViewModel.Sections(tasks, t => t.Type?.TypeId, t => t.Type.Name,
                (Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN));
        }

        /// <summary>
        /// Picks an object type, asks for the name, creates the task and sets its type. A name that
        /// a task of the chosen type already has is refused without a message.
        /// </summary>
        private async Task NewTask()
        {
            await (Application.Current as App).ShowLoading();
            var existingTasks = await TasksProvider.GetTasks(false);
            var objectTypes = existingTasks == null ? null : await FTApiService.Instance.ObjectTypeList();
            await (Application.Current as App).HideLoading();

            // Without the tasks the provider has told the user already; without the types, tell here.
            if (objectTypes == null)
            {
                if (existingTasks != null) UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                return;
            }

            var selectedName = await DSAlertView.ShowActionAlertAsync("Objekttyp auswählen", "Abbrechen", null, objectTypes.Select(x => x.Name).ToArray());
            // Cancelling matches no type; two types of the same name resolve to the first.
            var selectedType = objectTypes.FirstOrDefault(x => x.Name.Equals(selectedName));
            if (selectedType == null)
            {
                return;
            }

            var pResult = await UserDialogs.Instance.PromptAsync(new PromptConfig()
            {
                InputType = InputType.Name,
                OkText = "Aufgabe anlegen",
                CancelText = "Abbrechen",
                Title = "Name eingeben"
            });

            if (pResult.Ok && !string.IsNullOrWhiteSpace(pResult.Text) && !existingTasks.Any(x => x.Type?.TypeId == selectedType.TypeId && x.Name.Equals(pResult.Text)))
            {
                await (Application.Current as App).ShowLoading();

                var newTask = await FTApiService.Instance.TaskNew(pResult.Text);
                var success = newTask != null ? await FTApiService.Instance.TaskSetObjectType(newTask.TaskId, selectedType.TypeId) : null;

                await (Application.Current as App).HideLoading();

                if (newTask != null && success == true)
                {
                    UserDialogs.Instance.Alert("Die Aufgabe wurde erfolgreich angelegt", newTask.Name);
                    await TasksProvider.GetTasks(true);
                    ReloadData();
                }
                else
                {
                    UsersViewModel.AlertLastError();
                }
            }
        }
    }
}
