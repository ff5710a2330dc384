/*
 * Collects a name, a latitude and longitude, and a radius in metres for a new location, and sends
 * them to the server. The coordinates start at the device's current position when LocationService
 * has one. They can be changed through typed prompts or by tapping the map, and each change
 * rebuilds the single circle drawn on the map. The properties are plain auto-properties, so every
 * method that changes one raises the change notification itself. Create needs a non-empty name and
 * closes the page once the server returns the new location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Acr.UserDialogs;

using CalneZa;
using CalneZa.Model;

using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;

using Mapsui.Geometries;
using Mapsui.UI;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class LocationNewViewModel : DSNavigationViewModel
    {
        public IDSAsyncCommand CreateCommand { get; set; }
        public IDSAsyncCommand NameCommand { get; set; }
        public IDSAsyncCommand LatitudeCommand { get; set; }
        public IDSAsyncCommand LongitudeCommand { get; set; }

        public System.Windows.Input.ICommand MapClickedCommand { get; set; }

        public IDSAsyncCommand RadiusCommand { get; set; }

        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Default radius of 250, which the radius prompt presents as metres.
        /// </summary>
        public double Radius { get; set; } = 250;

        /// <summary>
        /// Depends on the name only; the coordinates always have some value, 0 when no position was
        /// known.
        /// </summary>
        public bool CanCreate => !string.IsNullOrEmpty(this.Name);

        public List<MapCircle> LocationCircles { get; set; } = new List<MapCircle>();

        public LocationNewViewModel()
        {
            this.CreateCommand = new DSAsyncCommand(this.Create);

            this.NameCommand = new DSAsyncCommand(this.NameSelected);
            this.LatitudeCommand = new DSAsyncCommand(this.LatitudeSelected);
            this.LongitudeCommand = new DSAsyncCommand(this.LongitudeSelected);

            this.MapClickedCommand = new Command<MapInfo>(this.MapClicked);

            this.RadiusCommand = new DSAsyncCommand(this.RadiusSelected);

            // Latitude and longitude are taken separately, so if either is unknown it stays at 0.
            if (LocationService.Instance.CurrentLatitude.HasValue)
                this.Latitude = LocationService.Instance.CurrentLatitude.Value;
            if (LocationService.Instance.CurrentLongitude.HasValue)
                this.Longitude = LocationService.Instance.CurrentLongitude.Value;
            this.RefreshCircle();
        }

        private void RefreshCircle()
        {
            // A List raises no collection change events, so a new list is assigned and the
            // property notification below makes the map rebind. The circle uses FromArgb with full
            // alpha and only the blue channel set.
            this.LocationCircles = new List<MapCircle>();
            this.LocationCircles.Add(new MapCircle
            {
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                Radius = this.Radius,
                Color = Mapsui.Styles.Color.FromArgb(255, 0, 0, 255)
            });
            this.OnPropertyChanged(nameof(this.LocationCircles));
        }

        private async Task Create()
        {
            // Guards against the command running while CanCreate is false, because the command
            // itself is not disabled by it.
            if (string.IsNullOrEmpty(this.Name))
                return;

            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            var location = await FTApiService.Instance.LocationNew(this.Name, this.Latitude, this.Longitude, this.Radius);
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            // A null location means the server call failed; the service's LastError then supplies
            // the message shown.
            if (location != null)
            {
                UserDialogs.Instance.Alert("Die Location wurde erfolgreich angelegt", location.Name);
                NavigationService.Instance.Pop();
            }
            else
            {
                UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Es ist ein Fehler aufgetreten");
            }
        }

        private async Task NameSelected()
        {
            var input = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = "OK",
                CancelText = "Abbrechen",
                Text = this.Name,
                Title = "Name eingeben"
            });
            // Cancelling or entering only whitespace keeps the previous name, but the
            // notifications are raised in every case.
            if (input.Ok && !string.IsNullOrWhiteSpace(input.Text))
                this.Name = input.Text;
            this.OnPropertyChanged(nameof(this.Name));
            this.OnPropertyChanged(nameof(this.CanCreate));
        }

        private async Task LatitudeSelected()
        {
            var input = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.DecimalNumber,
                OkText = "OK",
                CancelText = "Abbrechen",
                Text = this.Latitude.ToString(),
                Title = "Breitengrad eingeben"
            });
            if (input.Ok && !string.IsNullOrWhiteSpace(input.Text))
            {
                try
                {
                    // No format provider is passed, so the parse uses the current culture, the
                    // same culture ToString used to prefill the prompt. Under a comma-decimal
                    // culture "52,5" becomes 52.5. Thousands separators and exponents are not
                    // allowed and make the parse throw. When it throws, Latitude and the circle
                    // stay as they were.
                    this.Latitude = Double.Parse(input.Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign);
                    this.RefreshCircle();
                }
                catch (Exception ex)
                {
                }
            }
            this.OnPropertyChanged(nameof(this.Latitude));
            this.OnPropertyChanged(nameof(this.CanCreate));
        }

        private async Task LongitudeSelected()
        {
            var input = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.DecimalNumber,
                OkText = "OK",
                CancelText = "Abbrechen",
                Text = this.Longitude.ToString(),
                Title = "Längengrad eingeben"
            });
            if (input.Ok && !string.IsNullOrWhiteSpace(input.Text))
            {
                try
                {
                    // Same parsing rules as the latitude prompt, including the leading sign, so
                    // western longitudes such as "-3,7" are accepted.
                    this.Longitude = Double.Parse(input.Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign);
                    this.RefreshCircle();
                }
                catch (Exception ex)
                {
                }
            }
            this.OnPropertyChanged(nameof(this.Longitude));
            this.OnPropertyChanged(nameof(this.CanCreate));
        }

        private void MapClicked(MapInfo info)
        {
            var x = info.WorldPosition.X;
            var y = info.WorldPosition.Y;
            // WorldPosition is in spherical Mercator metres; ToLonLat converts it to degrees with
            // X as longitude and Y as latitude, which is why X is assigned to Longitude.
            var point = Mapsui.Projection.SphericalMercator.ToLonLat(x, y);

            this.Longitude = point.X;
            this.Latitude = point.Y;
            this.RefreshCircle();

            this.OnPropertyChanged(nameof(this.Longitude));
            this.OnPropertyChanged(nameof(this.Latitude));
            this.OnPropertyChanged(nameof(this.CanCreate));
        }

        private async Task RadiusSelected()
        {
            var input = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.DecimalNumber,
                OkText = "OK",
                CancelText = "Abbrechen",
                Text = this.Radius.ToString(),
                Title = "Radius in Metern eingeben"
            });
            if (input.Ok && !string.IsNullOrWhiteSpace(input.Text))
            {
                try
                {
                    // Unlike the coordinates, no leading sign is allowed, so "-100" throws and the
                    // radius keeps its previous value.
                    this.Radius = Double.Parse(input.Text, NumberStyles.AllowDecimalPoint);
                    this.RefreshCircle();
                }
                catch (Exception ex)
                {
                }
            }
            // Raised even when the input was cancelled or rejected, so the bound text is refreshed
            // from the unchanged value.
            this.OnPropertyChanged(nameof(this.Radius));
            this.OnPropertyChanged(nameof(this.CanCreate));
        }
    }
}
