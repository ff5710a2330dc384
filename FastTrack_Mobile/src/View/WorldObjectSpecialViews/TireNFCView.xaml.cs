/*
 * Builds a navigation page from compiled XAML and binds it to a view model constructed around the
 * single world object passed in.
 */
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.WorldObjectSpecialViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TireNFCView : CalneZa.View.DSNavigationView
	{
		public TireNFCView(FTApiWorldObject tire)
		{
			InitializeComponent ();
            // Each page instance gets its own view model for the given object.
            BindingContext = new TireNFCViewModel(tire);
        }
	}
}
