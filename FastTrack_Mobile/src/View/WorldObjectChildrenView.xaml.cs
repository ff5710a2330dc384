/*
 * A page whose parameterized constructor builds the XAML layout, sets a fixed title, binds a view
 * model built from the given world object and adds a left accessory option.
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
    public partial class WorldObjectChildrenView : DSNavigationView
    {
        /// <summary>
        /// Builds only the layout, leaving the title, binding context and accessory unset.
        /// </summary>
        public WorldObjectChildrenView()
        {
            InitializeComponent();
        }

        public WorldObjectChildrenView(FTApiWorldObject worldObject)
        {
            InitializeComponent();
            this.Title = "Verknüpfungen";

            BindingContext = new WorldObjectChildrenViewModel(worldObject);

            // Selected takes the value NavigationService.Instance.Main holds when this constructor
            // runs.
            LeftAccessoryItem = new DSOptionItem()
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
