/*
 * Loads the page's XAML, binds it to a TaskViewModel built from the given id, and puts a "home"
 * image option on its left.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskView : DSNavigationView
    {
        public TaskView(long id)
        {
            InitializeComponent();
            BindingContext = new TaskViewModel(id);
            // The option's Selected value is taken from NavigationService's shared Instance.
            LeftAccessoryItem = new CalneZa.View.DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
