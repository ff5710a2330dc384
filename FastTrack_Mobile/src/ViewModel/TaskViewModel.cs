/*
 * Loads one task by id every time the screen appears and exposes its name and the names of its
 * object type and group for binding. All of these read Info, so they stay null or false until a
 * load succeeds.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Detail screen of one task: its name and the object type or object group it belongs to.
    /// </summary>
    public class TaskViewModel : DSNavigationViewModel
    {
        private long TaskId { get; set; }

        private FTApiTask Info { get; set; }

        public string TaskName => Info?.Name;
        public string TypeName => Info?.Type?.Name;
        public string GroupName => Info?.Group?.Name;
        public bool HasType => Info?.Type != null;
        public bool HasGroup => Info?.Group != null;

        public TaskViewModel(long id)
        {
            TaskId = id;
        }

        public override void OnAppear()
        {
            base.OnAppear();
            // Not awaited, so OnAppear returns at once while the load runs; it repeats on every
            // appearance.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Application.Current as App).ShowLoading();

            Info = await FTApiService.Instance.TaskInfo(TaskId);
            if (Info == null)
            {
                UserDialogs.Instance.Alert("Beim Abrufen der Aufgabe ist ein Fehler aufgetreten");
            }

            // A null name signals that every property changed, so all the derived values refresh
            // together, also after a failed load has left Info null.
            OnPropertyChanged(null);

            await (Application.Current as App).HideLoading();
        }
    }
}
