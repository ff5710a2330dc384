/*
 * Code-behind for the compiled XAML login screen, whose only setup is binding a new
 * LoginViewModel.
 */
using CalneZa.View;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : DSNavigationView
    {
        public LoginView()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }
    }
}
