/*
 * Builds the task-recording screen from compiled XAML, binds it to a view model made from the
 * given task and optional world id, and adds a home image button to the left navigation slot.
 */
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordTaskView : CalneZa.View.DSNavigationView
    {
        public RecordTaskView(FTApiTask task, string worldId = null)
        {
            InitializeComponent();

            // A null worldId is passed on unchanged with the task.
            BindingContext = new RecordTaskViewModel(task, worldId);

            // Selected is set from the shared NavigationService instance's Main member.
            LeftAccessoryItem = new CalneZa.View.DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main

            };
        }
    }
}
