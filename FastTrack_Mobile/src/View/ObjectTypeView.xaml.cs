/*
 * Shows one object type, chosen by id, with a view model built from that id and a home item read
 * from the shared navigation service.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;

namespace FastTrack_Mobile.View
{
    public partial class ObjectTypeView : DSNavigationView
    {
        public ObjectTypeView(long typeId)
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML-loaded bindings resolve against this view
            // model.
            BindingContext = new ObjectTypeViewModel(typeId);

            LeftAccessoryItem = new DSOptionItem()
            {
                Image = "home",
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
