using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
    /// <summary>
    /// The tire type's parameters with the tire's values, each changed and saved on its own. The
    /// tread depths are left to the tire screen and its wheel picker.
    /// </summary>
    public class TireDetailsViewModel : DSNavigationViewModel
    {
        #region Properties
        private FTApiWorldObject Tire { get; set; }
        private FTApiObjectType TireType { get; set; }
        public string Name => Tire?.Name;
        public DSObservableRangeCollection<ParameterEntry> Parameters { get; set; } = new DSObservableRangeCollection<ParameterEntry>();
        #endregion

        public TireDetailsViewModel(FTApiWorldObject tire)
        {
            Tire = tire;
        }

        public override void OnAppear()
        {
            base.OnAppear();
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        /// <summary>
        /// Loads the type (for the list entries as they are now) and the tire's values.
        /// </summary>
        private async Task ReloadData()
        {
            await (Application.Current as App).ShowLoading();
            TireType = await FTApiService.Instance.ObjectTypeInfo(Tire.Type.TypeId) ?? TireType;
            if (TireType == null)
                UsersViewModel.AlertLastError();
            await FTApiService.Instance.ObjectRefresh(Tire);
            await (Application.Current as App).HideLoading();
            ShowParameters();
        }

        private void ShowParameters()
        {
            Parameters.ReplaceRange(TireType?.Parameters.Where(x => !TireService.TreadParameters.Contains(x.Name)).Select(x => new ParameterEntry(this, x))
                ?? Enumerable.Empty<ParameterEntry>());
            OnPropertyChanged(nameof(Name));
        }

        /// <summary>
        /// A list value is picked (or typed) in the list dialog and stored as its path, e.g.
        /// "Winter / Nokian"; text and numbers are typed, numbers stored invariantly ("7.5", a
        /// comma is taken as the decimal point). An empty input clears the value.
        /// </summary>
        private async Task Select(FTApiObjectTypeParameter parameter)
        {
            string value;
            if (parameter.Type == FTApiObjectTypeParameter.ParameterType.List)
            {
                var path = await ObjectTypeParameterDataItemSelectDialog.ShowAsync(parameter, allowManualEntry: true);
                if (path == null)
                    return;
                value = string.Join(" / ", path);
            }
            else
            {
                bool number = parameter.Type == FTApiObjectTypeParameter.ParameterType.Number;
                var input = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    InputType = number ? InputType.DecimalNumber : InputType.Name,
                    OkText = "OK",
                    CancelText = "Abbrechen",
                    Text = TireViewModel.Value(Tire, parameter),
                    Title = parameter.Name
                });
                if (!input.Ok)
                    return;
                value = input.Text?.Trim() ?? "";
                if (number && value != "")
                {
                    if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                    {
                        UserDialogs.Instance.Alert($"{value} ist keine Zahl", parameter.Name);
                        return;
                    }
                    value = parsed.ToString(CultureInfo.InvariantCulture);
                }
            }

            await TireViewModel.SaveValue(Tire, parameter, value);
            ShowParameters();
        }

        public class ParameterEntry
        {
            public string Name { get; private set; }
            /// <summary>
            /// The tire's value, "-" when it has none.
            /// </summary>
            public string Value { get; private set; }
            public ICommand SelectCommand { get; private set; }

            public ParameterEntry(TireDetailsViewModel owner, FTApiObjectTypeParameter parameter)
            {
                Name = parameter.Name;
                var value = TireViewModel.Value(owner.Tire, parameter);
                Value = string.IsNullOrEmpty(value) ? "-" : value;
                SelectCommand = new DSAsyncCommand(() => owner.Select(parameter));
            }
        }
    }
}
