using Xamarin.Forms;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;

namespace FastTrack_Mobile.View.WorldObjectSpecialViews
{
    /// <summary>
    /// Reifen-Anzeige mit Profiltiefen und Verknüpfungen zu Fahrzeug und Lagerort
    /// </summary> 
    public partial class TireView : ContentView
    {
        /// <summary>
        /// Without a tire, the binding context is inherited from the parent element.
        /// </summary>
        public TireView()
        {          
            InitializeComponent();  
        }

        /// <summary>
        /// Reifen-Anzeige für den übergebenen Reifen
        /// </summary> 
        /// <param name="tire"></param>
        public TireView(FTApiWorldObject tire)
        {
            InitializeComponent();

            // All XAML bindings, including tread values and link commands, resolve against this
            // view model.
            BindingContext = new TireViewModel(tire);
        }
    }
}
