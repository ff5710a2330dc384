/*
 * Builds a Xamarin.Forms page from its compiled XAML; the constructor taking a world object also
 * sets the page title and binds a view model created from that object.
 */
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorldObjectTaskRecordsHistoryView : CalneZa.View.DSNavigationView
    {
        public WorldObjectTaskRecordsHistoryView()
        {
            InitializeComponent();
        }

        public WorldObjectTaskRecordsHistoryView(FTApiWorldObject worldObject)
        {
            InitializeComponent();
            this.Title = "Aufgaben";
            // The XAML's bindings resolve against this view model; the parameterless constructor
            // sets no binding context itself.
            this.BindingContext = new WorldObjectTaskRecordsHistoryViewModel(worldObject);
        }
    }
}
