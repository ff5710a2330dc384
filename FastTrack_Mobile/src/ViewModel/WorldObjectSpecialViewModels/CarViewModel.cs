using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
    /// <summary>
    /// The car part of the object screen: the tires among the car's children, each marked when it
    /// is in a storage.
    /// </summary>
    public class CarViewModel : DSNavigationViewModel
    {
        #region Private Variables
        private bool _isLoading;
        #endregion

        #region Properties
        private FTApiWorldObject Car { get; set; }
        public string Name => Car?.Name;
        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public DSObservableRangeCollection<CarTireTableEntry> Tires { get; set; } = new DSObservableRangeCollection<CarTireTableEntry>();
        #endregion

        public CarViewModel(FTApiWorldObject car)
        {
            Car = car;
            TaskUtilities.FireAndForgetAsync(LoadTiresAsync());
        }

        /// <summary>
        /// Loads the tires one after another, each shown as soon as it has come; a tire that
        /// cannot be loaded is left out.
        /// </summary>
        private async Task LoadTiresAsync()
        {
            IsLoading = true;
            var tireType = TireService.Instance.TireObjectType;
            foreach (var child in Car?.Children?.Where(x => tireType != null && x.Type?.TypeId == tireType.TypeId) ?? Enumerable.Empty<FTApiWorldObjectChild>())
            {
                var tire = await FTApiService.Instance.ObjectInfo(child.InternalId);
                if (tire != null)
                    Tires.Add(new CarTireTableEntry(tire));
            }
            IsLoading = false;
        }

        public class CarTireTableEntry
        {
            private FTApiWorldObject Tire { get; set; }
            public string Name => Tire?.Name;
            public bool InStorage => TireService.ParentOfType(Tire, TireService.Instance.TireStorageObjectType) != null;
            public ICommand SelectCommand { get; private set; }

            public CarTireTableEntry(FTApiWorldObject tire)
            {
                Tire = tire;
                SelectCommand = new Command(() => NavigationService.Instance.Object(Tire.InternalId));
            }
        }
    }
}
