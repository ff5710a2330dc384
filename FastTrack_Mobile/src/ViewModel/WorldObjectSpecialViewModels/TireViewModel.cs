/*
 * Backs the tire part of an object screen. It reads four tread-depth parameters from the tire's
 * parameter values and edits them through a two-wheel picker. It also shows, opens, removes or
 * replaces the car and storage objects that hold the tire as a child. Every edit calls the server,
 * then asks the service to refresh the tire object and raises one notification for all properties,
 * so the derived texts are recomputed. TireService supplies the parameter definitions and the car
 * and storage object types.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
    /// <summary>
    /// The tire part of the object screen: tread depth per wheel, set through the wheel picker, and
    /// the car and the storage the tire belongs to (both are parents of the tire).
    /// </summary>
    public class TireViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Whole millimetres 0–20 and tenths 0–9.
        /// </summary>
        private static readonly string[][] TreadWheels =
        {
            Enumerable.Range(0, 21).Select(x => x.ToString()).ToArray(),
            Enumerable.Range(0, 10).Select(x => x.ToString()).ToArray()
        };

        #region Properties
        /// <summary>
        /// Tire is never reassigned after construction; every displayed value is read from it on
        /// demand.
        /// </summary>
        private FTApiWorldObject Tire { get; set; }

        /// <summary>
        /// Each tread text is looked up again on every read, so one notification updates all four.
        /// </summary>
        public string TreadVl => Tread(TireService.PARAMETER_TREAD_VL);
        public string TreadVr => Tread(TireService.PARAMETER_TREAD_VR);
        public string TreadHl => Tread(TireService.PARAMETER_TREAD_HL);
        public string TreadHr => Tread(TireService.PARAMETER_TREAD_HR);
        public ICommand TreadVlCommand { get; private set; }
        public ICommand TreadVrCommand { get; private set; }
        public ICommand TreadHlCommand { get; private set; }
        public ICommand TreadHrCommand { get; private set; }

        public string ParentCarName => TireService.ParentOfType(Tire, TireService.Instance.CarObjectType)?.Name;
        public ICommand OpenCarCommand { get; private set; }
        public ICommand RemoveCarCommand { get; private set; }
        public ICommand ChangeCarCommand { get; private set; }

        public string ParentStorageName => TireService.ParentOfType(Tire, TireService.Instance.TireStorageObjectType)?.Name;
        public ICommand OpenStorageCommand { get; private set; }
        public ICommand RemoveStorageCommand { get; private set; }
        public ICommand ChangeStorageCommand { get; private set; }

        public bool TireStorageEnabled => TireService.Instance.TireStorageObjectType != null;
        #endregion

        public TireViewModel(FTApiWorldObject tire)
        {
            Tire = tire;

            // Each command captures its parameter name, so one SelectTread serves all four tread
            // positions.
            TreadVlCommand = new DSAsyncCommand(() => SelectTread(TireService.PARAMETER_TREAD_VL));
            TreadVrCommand = new DSAsyncCommand(() => SelectTread(TireService.PARAMETER_TREAD_VR));
            TreadHlCommand = new DSAsyncCommand(() => SelectTread(TireService.PARAMETER_TREAD_HL));
            TreadHrCommand = new DSAsyncCommand(() => SelectTread(TireService.PARAMETER_TREAD_HR));

            // Opening only navigates and needs no await, so a plain Command is used; the other
            // commands await server calls.
            OpenCarCommand = new Command(() => OpenParent(TireService.Instance.CarObjectType));
            // The second argument is both the verb in the question and the confirm button's label
            // that RemoveParent compares the answer against.
            RemoveCarCommand = new DSAsyncCommand(() => RemoveParent(TireService.Instance.CarObjectType, "entfernen"));
            ChangeCarCommand = new DSAsyncCommand(() => ChangeParent(TireService.Instance.CarObjectType));

            OpenStorageCommand = new Command(() => OpenParent(TireService.Instance.TireStorageObjectType));
            RemoveStorageCommand = new DSAsyncCommand(() => RemoveParent(TireService.Instance.TireStorageObjectType, "auslagern"));
            ChangeStorageCommand = new DSAsyncCommand(() => ChangeParent(TireService.Instance.TireStorageObjectType));
        }

        /// <summary>
        /// The tire's value of the parameter; null when it has none.
        /// </summary>
        internal static string Value(FTApiWorldObject tire, FTApiObjectTypeParameter parameter) =>
            tire?.ParameterValues?.FirstOrDefault(x => x.ParameterId == parameter?.ParameterId)?.Value;

        /// <summary>
        /// The tread depth in mm as stored ("7.5"), "-" when unset.
        /// </summary>
        private string Tread(string name)
        {
            var value = Value(Tire, TireService.Instance.TireParameter(name));
            return string.IsNullOrEmpty(value) ? "-" : value;
        }

        /// <summary>
        /// Saves the value of one of the tire's parameters (empty clears it) and reloads the tire.
        /// </summary>
        internal static async Task SaveValue(FTApiWorldObject tire, FTApiObjectTypeParameter parameter, string value)
        {
            await (Application.Current as App).ShowLoading();
            // Only an explicit true counts as success; false or null shows the last error. The
            // tire is refreshed either way, so the screen shows whatever the server holds.
            if (await FTApiService.Instance.ObjectSetParameterValue(tire.InternalId, parameter.ParameterId, value) != true)
                UsersViewModel.AlertLastError();
            await FTApiService.Instance.ObjectRefresh(tire);
            await (Application.Current as App).HideLoading();
        }

        private async Task Reload()
        {
            await FTApiService.Instance.ObjectRefresh(Tire);
            // A null name marks every property as changed, including the parent names and all
            // tread texts.
            OnPropertyChanged(null);
        }

        #region Command Functions
        /// <summary>
        /// The picker starts at the current depth (0.0 when unset); its answer is stored as "7.5".
        /// </summary>
        private async Task SelectTread(string name)
        {
            // Without a definition for this tread there is nothing to save to, so the picker is
            // not shown.
            var parameter = TireService.Instance.TireParameter(name);
            if (parameter == null)
                return;

            int[] selected = null;
            // The invariant culture makes a stored "7.5" read as 7.5 whatever the device's culture
            // is. A missing or unparsable value leaves selected null.
            if (double.TryParse(Value(Tire, parameter), NumberStyles.Float, CultureInfo.InvariantCulture, out double mm))
            {
                // The depth becomes whole tenths clamped to 0..209, so both indices stay inside
                // the wheels. For example, 7.46 gives 75, which is wheels 7 and 5; 25 gives 209,
                // which is 20 and 9; and -1 gives 0.
                int tenths = Math.Max(0, Math.Min(209, (int)Math.Round(mm * 10)));
                selected = new[] { tenths / 10, tenths % 10 };
            }

            var answer = await WheelPickerDialog.ShowAsync(name, TreadWheels, selected);
            if (answer == null)
                return;

            // The value is written with a dot whatever the culture, so picks 7 and 5 give "7.5",
            // which the invariant parse above reads back.
            await SaveValue(Tire, parameter, $"{answer[0]}.{answer[1]}");
            // SaveValue has already refreshed the tire, so only the notification is needed here.
            OnPropertyChanged(null);
        }

        private void OpenParent(FTApiObjectTypeShort type)
        {
            var parent = TireService.ParentOfType(Tire, type);
            // Without a parent of that type the tap does nothing.
            if (parent != null)
                NavigationService.Instance.Object(parent.InternalId);
        }

        private async Task RemoveParent(FTApiObjectTypeShort type, string action)
        {
            var parent = TireService.ParentOfType(Tire, type);
            if (parent == null)
                return;
            // Only the action verb proceeds; cancel or any other answer returns without a server
            // call.
            if (await DSAlertView.ShowActionAlertAsync($"{parent.Name}: {action}?", "Abbrechen", action, null) != action)
                return;

            await (Application.Current as App).ShowLoading();
            // The link is removed on the parent's side, and the device's current position is sent
            // along.
            if (await FTApiService.Instance.ObjectRemoveChild(parent.InternalId, Tire.InternalId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude) != true)
                UsersViewModel.AlertLastError();
            // The reload also runs after a failed call, so the shown parent matches the server.
            await Reload();
            await (Application.Current as App).HideLoading();
        }

        /// <summary>
        /// Links the tire to the car or storage read by code, NFC tag or typed id; the new link is
        /// made first, then the old one of that type is removed.
        /// </summary>
        private async Task ChangeParent(FTApiObjectTypeShort type)
        {
            var worldId = await ScanDialog.AskWorldIdAsync();
            if (worldId == null)
                return;

            await (Application.Current as App).ShowLoading();
            var parent = await FTApiService.Instance.ObjectInfoByWorldId(worldId);
            var old = TireService.ParentOfType(Tire, type);
            if (parent == null)
            {
                UsersViewModel.AlertLastError();
            }
            else if (type == null || parent.Type?.TypeId != type.TypeId)
            {
                // A null type also lands here, so nothing is linked when that object type is not
                // available.
                UserDialogs.Instance.Alert($"{parent.Name} ist kein Objekt vom Typ {type?.Name}", "Falscher Objekttyp");
            }
            else if (await FTApiService.Instance.ObjectAddChild(parent.InternalId, Tire.InternalId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude) != true)
            {
                UsersViewModel.AlertLastError();
            }
            else if (old != null && old.InternalId != parent.InternalId)
            {
                // The old link is removed only after the new one succeeded, so a failure keeps the
                // old parent. Rescanning the current parent skips the removal, so the fresh link
                // is not undone.
                await FTApiService.Instance.ObjectRemoveChild(old.InternalId, Tire.InternalId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
            }
            // Every branch, including the failures, ends with a reload and hides the indicator.
            await Reload();
            await (Application.Current as App).HideLoading();
        }
        #endregion
    }
}
