/*
 * Builds a Xamarin.Forms view for a car world object, optionally binding it to a CarViewModel
 * built from the API object.
 */
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.WorldObjectSpecialViews
{
    public partial class CarView : ContentView
    {
        public CarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor loads the XAML layout before the binding
        /// context is assigned.
        /// </summary>
        public CarView(FTApiWorldObject car): this() { 
            BindingContext = new CarViewModel(car);
        }
    }
}
