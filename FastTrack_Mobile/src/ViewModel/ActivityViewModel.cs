/*
 * Shows one activity's starting and ending task lists and lets the user add tasks to or remove
 * tasks from either list on the server. Each time the page appears, ReloadData fetches the
 * activity again by its id and replaces the contents of both bound collections. Each add or remove
 * command first asks the user through a dialog, then calls the matching service method while the
 * loading indicator is shown, and then reloads. The lists therefore always come from a fresh
 * server copy rather than from local edits.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

using CalneZa.Model;
using CalneZa.View;

using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;

namespace FastTrack_Mobile.ViewModel
{
    public class ActivityViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Holds the object passed to the constructor until the first reload, then each fetched
        /// copy; ReloadData reads only its ActivityId before replacing it.
        /// </summary>
        private FTApiActivity Activity { get; set; }

        /// <summary>
        /// Evaluated on every read, so it follows the app's current user; with no user the
        /// null-conditional gives null, which never equals the admin type, so the result is false.
        /// </summary>
        public bool CanEdit => (Xamarin.Forms.Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN; 
        public string Name => Activity?.Name;
        /// <summary>
        /// Created once and never reassigned; ReplaceRange swaps the items in place so views bound
        /// to these instances see each reload.
        /// </summary>
        public DSObservableRangeCollection<FTApiTask> StartingTasks { get; private set; } = new DSObservableRangeCollection<FTApiTask>();
        public DSObservableRangeCollection<FTApiTask> EndingTasks { get; private set; } = new DSObservableRangeCollection<FTApiTask>();

        public System.Windows.Input.ICommand AddStartingTaskCommand { get; set; }
        public System.Windows.Input.ICommand RemoveStartingTaskCommand { get; set; }
        public System.Windows.Input.ICommand AddEndingTaskCommand { get; set; }
        public System.Windows.Input.ICommand RemoveEndingTaskCommand { get; set; }

        public ActivityViewModel(FTApiActivity activity)
        {
            Activity = activity;

            AddStartingTaskCommand = new DSAsyncCommand(AddStartingTask);
            // The remove commands take the tapped task as their parameter, while the add commands
            // take none and ask for a task in a dialog.
            RemoveStartingTaskCommand = new DSAsyncCommand<FTApiTask>(RemoveStartingTask);

            AddEndingTaskCommand = new DSAsyncCommand(AddEndingTask);
            RemoveEndingTaskCommand = new DSAsyncCommand<FTApiTask>(RemoveEndingTask);
        }

        public override void OnAppear()
        {
            base.OnAppear();
            // OnAppear cannot await, so the reload is started without waiting; running it on every
            // appearance picks up changes made on other pages.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            // A null result from the service is treated as a failed fetch: the user sees an alert
            // and the page is popped instead of filling the lists.
            this.Activity = await FTApiService.Instance.ActivityInfo(this.Activity.ActivityId);
            if (this.Activity == null)
            {
                UserDialogs.Instance.Alert("Beim Abrufen der Activity ist ein Fehler aufgetreten");
                NavigationService.Instance.Pop();
            }
            else
            {
                StartingTasks.ReplaceRange(this.Activity.StartingTasks);
                EndingTasks.ReplaceRange(this.Activity.EndingTasks);
            }

            this.OnPropertyChanged();

            await(Xamarin.Forms.Application.Current as App).HideLoading();
        }

        private async Task AddStartingTask()
        {
            // A null selection ends the command before the loading indicator is shown, so nothing
            // is sent.
            var selectedTask = await SelectTaskDialog.ShowAsync("Aufgabe zum Starten auswählen");
            if (selectedTask == null)
                return;
            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            await FTApiService.Instance.ActivityAddStartingTask(Activity.ActivityId, selectedTask.TaskId);
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            // The add call's result is not inspected; the reload shows whatever the server now
            // holds.
            await this.ReloadData();
        }

        private async Task RemoveStartingTask(FTApiTask task)
        {
            var cancel = "Abbrechen";
            // Only the cancel label counts as cancelling; any other answer, such as the remove
            // button, goes on to the removal.
            if (await DSAlertView.ShowActionAlertAsync("Aufgabe entfernen?", cancel, "Entfernen") == cancel)
                return;

            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            await FTApiService.Instance.ActivityRemoveStartingTask(Activity.ActivityId, task.TaskId);
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            await this.ReloadData();
        }

        private async Task AddEndingTask()
        {
            var selectedTask = await SelectTaskDialog.ShowAsync("Aufgabe zum Beenden auswählen");
            if (selectedTask == null)
                return;
            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            // Same sequence as AddStartingTask, but against the ending task list.
            await FTApiService.Instance.ActivityAddEndingTask(Activity.ActivityId, selectedTask.TaskId);
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            await this.ReloadData();
        }

        private async Task RemoveEndingTask(FTApiTask task)
        {
            var cancel = "Abbrechen";
            if (await DSAlertView.ShowActionAlertAsync("Aufgabe entfernen?", cancel, "Entfernen") == cancel)
                return;

            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            // Same sequence as RemoveStartingTask, but against the ending task list.
            await FTApiService.Instance.ActivityRemoveEndingTask(Activity.ActivityId, task.TaskId);
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            await this.ReloadData();
        }
    }
}
