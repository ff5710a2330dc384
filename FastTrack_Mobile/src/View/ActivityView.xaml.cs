/*
 * Shows one activity: it builds the XAML layout, binds an ActivityViewModel made from the given
 * activity, and adds a home button that makes the main menu the new root.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityView : DSNavigationView
    {
        public ActivityView(FTApiActivity activity)
        {
            InitializeComponent();
            // The remove buttons of the task rows reach their commands through this context.
            BindingContext = new ActivityViewModel(activity);
            // Main is passed as a method group, so the navigation stack is replaced only when the
            // button is tapped, not while the view is built.
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
