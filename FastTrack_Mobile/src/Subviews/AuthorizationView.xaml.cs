/*
 * Code-behind for a compiled XAML navigation screen: it builds the layout, then binds it to a new
 * AuthorizationViewModel.
 */
using CalneZa.View;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.Subviews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizationView : DSNavigationView
    {
        public AuthorizationView()
        {
            InitializeComponent();
            BindingContext = new AuthorizationViewModel();
        }
    }
}
