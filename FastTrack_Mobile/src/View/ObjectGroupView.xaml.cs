/*
 * Builds the navigation page for one object group: binds it to a view model created from the given
 * id and puts a home image option on the left.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public partial class ObjectGroupView : DSNavigationView
    {
        public ObjectGroupView(long id)
        {
            InitializeComponent();

            this.BindingContext = new ObjectGroupViewModel(id);
            this.LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }
    }
}
