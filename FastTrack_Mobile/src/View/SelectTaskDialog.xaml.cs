/*
 * Shows a modal task picker and returns the chosen task, or null when the user cancels, to an
 * awaiting caller. ShowAsync pushes the dialog and waits on a TaskCompletionSource stored in
 * AttachedObject. Three tabs (object types, object groups, general) share one TasksViewModel and
 * report picks through Handle_Select. Selecting and cancelling both only record SelectedTask and
 * dismiss the dialog. The awaiting caller gets its result from OnDetach, which fires OnDismissed.
 */
using System;
using System.Threading.Tasks;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.SelectTaskViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    public partial class SelectTaskDialog : DSNavigationView
    {
        public static async Task<FTApiTaskShort> ShowAsync(string title)
        {
            // The completion source travels as AttachedObject, and each callback receives it as
            // its attachment argument.
            var taskCompletion = new TaskCompletionSource<FTApiTaskShort>();

            SelectTaskDialog alert = new SelectTaskDialog(title)
            {
                AttachedObject = taskCompletion,
            };

            // Selecting only closes the dialog; the chosen task is already in SelectedTask and is
            // delivered when the dialog detaches.
            alert.OnSelect = async (alert, attachment) =>
            {
                await alert?.Dismiss();
            };

            alert.OnCancel = async (alert, attachment) =>
            {
                await alert?.Dismiss();
            };

            // Because the result is set here, the select and cancel paths deliver their outcome
            // the same way; a cancel yields null.
            alert.OnDismissed = (alert, attachment) =>
            {
                (attachment as TaskCompletionSource<FTApiTaskShort>)?.SetResult(alert.SelectedTask);
            };

            await DSAlertView.DefaultNavigationPage.PushModalView(alert);
            DSAlertView.DefaultNavigationPage.DismissModalOnTapOutside = false;

            // Suspends until OnDismissed completes the source after the dialog has been removed.
            return await taskCompletion.Task;
        }

        public SelectTaskDialog(string title)
        {
            InitializeComponent();
            BindingContext = this;

            if (title != null)
            {
                TitleLabel.Text = title;
            }
            else
            {
                TitleLabel.IsVisible = false;
            }

            // One TasksViewModel is shared so that all three tab view models work from the same
            // task data.
            TasksViewModel tasksViewModel = new TasksViewModel();
            var typesView = new GroupedTextCellListView()
            {
                Title = "Objekttypen",
                BindingContext = new SelectTaskTypesViewModel(tasksViewModel)
                {
                    OnSelect = Handle_Select,
                },
            };
            var groupsView = new GroupedTextCellListView()
            {
                Title = "Objektgruppen",
                BindingContext = new SelectTaskGroupsViewModel(tasksViewModel)
                {
                    OnSelect = Handle_Select
                },
            };
            var allView = new TextCellListView()
            {
                Title = "Allgemein",
                BindingContext = new SelectTaskAllViewModel(tasksViewModel)
                {
                    OnSelect = Handle_Select
                },
            };
            TabView.SetItems(typesView, groupsView, allView);
        }

        public Action<SelectTaskDialog, object> OnSelect { get; set; }
        public Action<SelectTaskDialog, object> OnCancel { get; set; }
        public Action<SelectTaskDialog, object> OnDismissed { get; set; }
        public FTApiTaskShort SelectedTask { get; set; } = null;

        /// <summary>
        /// Base detach runs first, then OnDismissed completes the pending ShowAsync call.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();

            OnDismissed?.Invoke(this, AttachedObject);
        }

        void Handle_Cancel(object sender, EventArgs e)
        {
            // Clearing SelectedTask before OnCancel makes the later OnDismissed report null even
            // if a task was picked earlier.
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedTask = null;
                OnCancel?.Invoke(this, AttachedObject);
            });
        }

        void Handle_Select(FTApiTaskShort task)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // SelectedTask must be set before OnSelect, because the dismissal it triggers
                // reads it to complete the caller's task.
                SelectedTask = task;
                OnSelect?.Invoke(this, AttachedObject);
            });
        }

        public async Task Dismiss()
        {
            await NavigationPage?.PopModalView(false);
        }
    }
}
