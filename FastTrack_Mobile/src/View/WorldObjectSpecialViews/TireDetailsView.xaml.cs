/*
 * Navigation page that loads its XAML layout, then binds it to a view model built from the given
 * world object.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.WorldObjectSpecialViews
{
    public partial class TireDetailsView : DSNavigationView
    {
        public TireDetailsView(FTApiWorldObject tire)
        {
            InitializeComponent();

            // The XAML bindings read their values from this per-tire view model.
            BindingContext = new TireDetailsViewModel(tire);
        }
    }
}
