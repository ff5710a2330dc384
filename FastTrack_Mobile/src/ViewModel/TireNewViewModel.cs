/*
 * Each command fills one field through a dialog and then raises a property change so the bound
 * form refreshes. Cancelling a dialog keeps the earlier value. The group list depends on the tire
 * type that TireService has loaded. Create requires a name and a group, and it also sends the
 * current location. On success, it swaps the form for the new object's screen.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Form for a new tire: a name, a group of the tire type and, optionally, a world id read by
    /// code, NFC tag or typed. The created tire is opened in place of the form.
    /// </summary>
    public class TireNewViewModel : DSNavigationViewModel
    {
        public IDSAsyncCommand NameCommand { get; set; }
        public IDSAsyncCommand GroupCommand { get; set; }
        public IDSAsyncCommand WorldIdCommand { get; set; }
        public IDSAsyncCommand CreateCommand { get; set; }

        public string Name { get; set; }
        public FTApiObjectGroupShort Group { get; set; }
        public string GroupName => Group?.Name;
        public string WorldId { get; set; }

        /// <summary>
        /// The world id is optional, so it does not count here.
        /// </summary>
        public bool CanCreate => Name != null && Group != null;

        public TireNewViewModel()
        {
            NameCommand = new DSAsyncCommand(NameSelected);
            GroupCommand = new DSAsyncCommand(GroupSelected);
            WorldIdCommand = new DSAsyncCommand(WorldIdSelected);
            CreateCommand = new DSAsyncCommand(Create);
        }

        private async Task NameSelected()
        {
            Name = await UsersViewModel.Ask("Name eingeben", "OK") ?? Name;
            // A null property name signals that every property changed, so CanCreate and GroupName
            // refresh along with Name.
            OnPropertyChanged(null);
        }

        private async Task GroupSelected()
        {
            var tireType = TireService.Instance.TireObjectType;
            await (Application.Current as App).ShowLoading();
            // A failed request stays null and leads to the error alert below. Otherwise, only
            // groups whose type id equals the tire type's id are kept.
            var groups = (await FTApiService.Instance.ObjectGroupList())?.Where(x => x.Type?.TypeId == tireType?.TypeId).ToList();
            await (Application.Current as App).HideLoading();

            if (groups == null)
            {
                UsersViewModel.AlertLastError();
                return;
            }
            if (groups.Count == 0)
            {
                UserDialogs.Instance.Alert($"Für den Objekttyp {tireType?.Name} gibt es keine Objektgruppe", "Keine Objektgruppe");
                return;
            }

            var result = await DSAlertView.ShowActionAlertAsync("Objektgruppe auswählen", "Abbrechen", null, groups.Select(x => x.Name).ToArray());
            // Cancelling matches no name and keeps the earlier group. Two groups with the same
            // name resolve to the first one.
            Group = groups.FirstOrDefault(x => x.Name == result) ?? Group;
            OnPropertyChanged(null);
        }

        private async Task WorldIdSelected()
        {
            WorldId = await ScanDialog.AskWorldIdAsync() ?? WorldId;
            // Only WorldId is raised, since it does not affect CanCreate or any other bound value.
            OnPropertyChanged(nameof(WorldId));
        }

        /// <summary>
        /// The server refuses a world id that another object has; the form then stays as it is.
        /// </summary>
        private async Task Create()
        {
            if (!CanCreate)
                return;

            await (Application.Current as App).ShowLoading();
            // The type id comes from the chosen group, which was filtered to the tire type.
            var tire = await FTApiService.Instance.ObjectNew(Name, Group.Type.TypeId, Group.GroupId, WorldId, null, null, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
            await (Application.Current as App).HideLoading();

            if (tire == null)
            {
                UsersViewModel.AlertLastError();
                return;
            }
            // The form is popped before the object is opened, so going back from the new tire
            // skips the form.
            NavigationService.Instance.Pop();
            NavigationService.Instance.Object(tire.InternalId);
        }
    }
}
