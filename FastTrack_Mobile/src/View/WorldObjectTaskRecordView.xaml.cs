/*
 * Shows one task record on a map page. The constructor sets the title, binds a view model built
 * from the record and makes the map's home action center on the record's position. Each appearance
 * re-centers the map after a short delay.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Mapsui.Projection;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorldObjectTaskRecordView : DSNavigationView
    {
        FTApiTaskRecord TaskRecord { get; set; }
        public WorldObjectTaskRecordView(FTApiTaskRecord taskRecord)
        {
            InitializeComponent();
            Title = taskRecord.TaskName;
            BindingContext = new WorldObjectTaskRecordViewModel(taskRecord);
            TaskRecord = taskRecord;
            // Converts longitude and latitude to spherical Mercator and zooms to the
            // third-from-last resolution, so the map needs at least three resolutions.
            MapsView.NativeMap.Home = n => n.NavigateTo(SphericalMercator.FromLonLat(taskRecord.Longitude, taskRecord.Latitude), this.MapsView.NativeMap.Resolutions[this.MapsView.NativeMap.Resolutions.Count - 3]);
            LeftAccessoryItem = new DSOptionItem { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }

        public override void OnAppear()
        {
            base.OnAppear();
            Device.InvokeOnMainThreadAsync(async () => {
                await Task.Delay(500);
                // Runs 500 ms after the page appears and uses the same center and zoom as the home
                // action.
                this.MapsView.NavigateTo(SphericalMercator.FromLonLat(TaskRecord.Longitude,TaskRecord.Latitude),this.MapsView.NativeMap.Resolutions[this.MapsView.NativeMap.Resolutions.Count - 3]);
            });
        }
    }
}
