/*
 * Displays a tire storage world object; the constructor taking the object binds the view to a new
 * TireStorageViewModel built from it.
 */
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.WorldObjectSpecialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TireStorageView : ContentView
    {
        /// <summary>
        /// Leaves BindingContext unset, so XAML bindings resolve against whatever context a parent
        /// or caller supplies.
        /// </summary>
        public TireStorageView()
        {
            InitializeComponent();
        }

        public TireStorageView(FTApiWorldObject tireStorage)
        {
            // Loads the XAML before BindingContext is assigned, so the bindings it declares exist
            // when the view model arrives.
            InitializeComponent();

            // Each view gets its own view model built from the storage.
            BindingContext = new TireStorageViewModel(tireStorage);
        }
    }
}
