/*
 * Lists the server's locations as text items, lets the user delete a location by selecting it, and
 * offers a command that opens the page for a new location. OnReload fetches the list while the
 * loading indicator is shown and returns an empty list when the fetch returns null. Selecting an
 * item opens an action sheet whose only option is delete. Confirming it calls the server, reports
 * the outcome and reloads the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using CalneZa;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    public class LocationsViewModel : ListViewModel
    {
        public System.Windows.Input.ICommand NewLocationCommand { get; set; }

        public LocationsViewModel()
        {
            NewLocationCommand = new Command(NewLocation);
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Xamarin.Forms.Application.Current as App).ShowLoading();
            var items = new List<TextItemViewModel>();
            var locations = await FTApiService.Instance.LocationList();
            if (locations != null)
            {
                foreach (FTApiLocation location in locations)
                {
                    // Each item wraps the location itself, and TitleFunc casts the stored value
                    // back to FTApiLocation to get the displayed name.
                    items.Add(new TextItemViewModel(location)
                    {
                        TitleFunc = (val) =>
                        {
                            return (val as FTApiLocation)?.Name;
                        },
                        HasOptions = false,
                    });
                }
            }
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            string[] options = new string[] { "Location löschen" };
            // No destructive button is passed, so the sheet offers only cancel and the delete
            // option; comparing the result with the options array tells the two apart.
            var result = await CalneZa.View.DSAlertView.ShowActionAlertAsync(((item.Value as FTApiLocation)?.Name), "Abbrechen", null, options);
            if (options.Contains(result))
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();
                var deleteResult = await FTApiService.Instance.LocationDelete((item.Value as FTApiLocation).LocationId);
                // Any result other than true is reported as an error.
                if (deleteResult == true)
                    UserDialogs.Instance.Alert("Die Location wurde gelöscht");
                else
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                await (Xamarin.Forms.Application.Current as App).HideLoading();
                // Reloads after both success and failure, so the list matches the server either
                // way.
                this.ReloadData();
            }
        }

        private void NewLocation()
        {
            // When the app reports missing permissions, an alert is shown instead of navigating to
            // the creation page.
            if(!(Xamarin.Forms.Application.Current as App).HasPermissions)
            {
                UserDialogs.Instance.Alert("Bearbeitungsfunktionen deaktiviert", "Fehlende Berechtigung");
                return;
            }
            NavigationService.Instance.NewLocation();
        }
    }
}
