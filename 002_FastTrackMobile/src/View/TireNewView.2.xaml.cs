using FastTrack_Mobile.Model;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using CalneZa.View;
using Xamarin.CommunityToolkit.Extensions;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TireNewView : DSNavigationView
    {
    }
}
