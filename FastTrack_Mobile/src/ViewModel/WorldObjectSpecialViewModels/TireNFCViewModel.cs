/*
 * Lets the user link an NFC tag to each of four slots on a tire object. Each slot property reads
 * the WorldId whose Description matches that slot's TireService constant. Each slot command gets a
 * tag from NFCDialog, passes it to UpdateNfc with the slot's description, then raises the slot's
 * property change so the view re-reads Tire. UpdateNfc needs a current location and refuses a tag
 * that is already linked to any object. Otherwise it replaces the slot's WorldId through
 * FTApiService.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
	public class TireNFCViewModel : DSNavigationViewModel
	{
        #region Properties
        /// <summary>
        /// Slot properties below return null while this is null.
        /// </summary>
        private FTApiWorldObject Tire { get; set; }

        public string Name => Tire?.Name;

        /// <summary>
        /// Returns the first WorldId whose Description equals the slot constant, or null if none
        /// matches; entries with a null Description are skipped. The other three slots work the
        /// same way.
        /// </summary>
        public string NfcVl => Tire?.WorldIds.FirstOrDefault(x => x.Description?.Equals(TireService.PARAMETER_NFC_VL) ?? false)?.WorldId;
        public ICommand NfcVlCommand { get; private set; }

        public string NfcHl => Tire?.WorldIds.FirstOrDefault(x => x.Description?.Equals(TireService.PARAMETER_NFC_HL) ?? false)?.WorldId;
        public ICommand NfcHlCommand { get; private set; }

        public string NfcVr => Tire?.WorldIds.FirstOrDefault(x => x.Description?.Equals(TireService.PARAMETER_NFC_VR) ?? false)?.WorldId;
        public ICommand NfcVrCommand { get; private set; }

        public string NfcHr => Tire?.WorldIds.FirstOrDefault(x => x.Description?.Equals(TireService.PARAMETER_NFC_HR) ?? false)?.WorldId;
        public ICommand NfcHrCommand { get; private set; }
        #endregion

        public TireNFCViewModel(FTApiWorldObject tire)
        {
            Tire = tire;

            NfcVlCommand = new DSAsyncCommand(NfcVlSelect);
            NfcHlCommand = new DSAsyncCommand(NfcHlSelect);
            NfcVrCommand = new DSAsyncCommand(NfcVrSelect);
            NfcHrCommand = new DSAsyncCommand(NfcHrSelect);
        }

        #region Command Functions
        private async Task NfcVlSelect()
        {
            string nfcVl = await NFCDialog.ShowAsync();
            // On a null dialog result the slot is left untouched and no change is raised.
            if (nfcVl is null) return;

            await UpdateNfc(TireService.PARAMETER_NFC_VL, nfcVl);
            // Raised even when UpdateNfc rejected the tag, so the view always re-reads the slot
            // from Tire.
            OnPropertyChanged(nameof(NfcVl));
        }

        private async Task NfcHlSelect()
        {
            string nfcHl = await NFCDialog.ShowAsync();
            if (nfcHl is null) return;

            await UpdateNfc(TireService.PARAMETER_NFC_HL, nfcHl);
            OnPropertyChanged(nameof(NfcHl));
        }

        private async Task NfcVrSelect()
        {
            string nfcVr = await NFCDialog.ShowAsync();
            if (nfcVr is null) return;

            await UpdateNfc(TireService.PARAMETER_NFC_VR, nfcVr);
            OnPropertyChanged(nameof(NfcVr));
        }

        private async Task NfcHrSelect()
        {
            string nfcHr = await NFCDialog.ShowAsync();
            if (nfcHr is null) return;

            await UpdateNfc(TireService.PARAMETER_NFC_HR, nfcHr);
            OnPropertyChanged(nameof(NfcHr));
        }
        #endregion

        private async Task UpdateNfc(string worldIdDescription, string newWorldId)
        {
            // The remove and add calls need both coordinates, so this check runs before the
            // loading overlay opens, and returning here needs no HideLoading.
            if (LocationService.Instance.CurrentLatitude is null || LocationService.Instance.CurrentLongitude is null)
            {
                UserDialogs.Instance.Alert("Die aktuelle Location wurde nicht gefunden");
                return;
            }

            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            // Check if Object with new WorldId exists
            var existingObject = await FTApiService.Instance.ObjectInfoByWorldId(newWorldId);
            // The lookup does not exclude this tire, so re-scanning a tag already on it is also
            // rejected.
            if (existingObject != null)
            {
                UserDialogs.Instance.Alert($"Dieser NFC-Tag ist bereits verknüpft mit {existingObject.Name}");
            }
            // Check if WorldId for Description exists
            else
            {
                // The slot's old WorldId is removed first, so it is replaced rather than kept
                // beside the new one. An empty slot only gets the add.
                var existingWorldId = Tire?.WorldIds?.FirstOrDefault(x => x.Description?.Equals(worldIdDescription) ?? false);
                if (existingWorldId != null)
                {
                    await FTApiService.Instance.ObjectRemoveWorldId(Tire.InternalId, existingWorldId.WorldId, LocationService.Instance.CurrentLatitude.Value, LocationService.Instance.CurrentLongitude.Value);
                }

                await FTApiService.Instance.ObjectAddWorldId(Tire.InternalId, newWorldId, worldIdDescription, LocationService.Instance.CurrentLatitude.Value, LocationService.Instance.CurrentLongitude.Value);
                await FTApiService.Instance.ObjectRefresh(Tire);
            }

            // Runs after both the rejected-tag path and the update path, closing the overlay
            // opened above.
            await (Xamarin.Forms.Application.Current as App).HideLoading();
        }
    }
}
