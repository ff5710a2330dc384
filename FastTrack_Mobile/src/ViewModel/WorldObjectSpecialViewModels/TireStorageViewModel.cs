/*
 * Lists the tires held by a tire storage object, and each row can open the tire or the car it
 * belongs to. The constructor starts LoadTiresAsync without awaiting it. The load keeps only
 * children whose type id matches TireService's tire type, fetches each one's info from
 * FTApiService and adds a row per result to Tires. Each row finds its car among the tire's parents
 * by TireService's car type.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
	public class TireStorageViewModel : DSNavigationViewModel
	{
        #region Private Variables
        private bool _isLoading;
        #endregion

        #region Properties
        private FTApiWorldObject TireStorage { get; set; }
        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public DSObservableRangeCollection<TireStorageTireTableEntry> Tires { get; set; } = new DSObservableRangeCollection<TireStorageTireTableEntry>();
        #endregion

        public TireStorageViewModel(FTApiWorldObject tireStorage)
        {
            TireStorage = tireStorage;

            // Not awaited, so the constructor returns before Tires is filled.
            TaskUtilities.FireAndForgetAsync(LoadTiresAsync());
        }

        private async Task LoadTiresAsync()
        {
            // Returns before IsLoading is set, so a storage without children leaves IsLoading
            // false and Tires unchanged.
            if (TireStorage?.Children is null) return;
            IsLoading = true;
            Tires.Clear();

            foreach (FTApiWorldObjectChild child in TireStorage.Children)
            {
                if (child.Type?.TypeId == TireService.Instance.TireObjectType?.TypeId)
                {
                    // Each fetch is awaited in turn, so rows keep child order, and children whose
                    // info is null are skipped.
                    FTApiWorldObject info = await FTApiService.Instance.ObjectInfo(child.InternalId);
                    if (info != null)
                    {
                        Tires.Add(new TireStorageTireTableEntry(info));
                    }
                }
            }

            IsLoading = false;
        }

        public class TireStorageTireTableEntry
        {
            #region Properties
            private FTApiWorldObject Tire { get; set; }
            public string Name => Tire?.Name;
            /// <summary>
            /// This is the first parent with a non-null Type whose TypeId equals the car type's, or
            /// null if there is none.
            /// </summary>
            public string ParentCarName => Tire?.Parents?.FirstOrDefault(x => x.Type != null && x.Type.TypeId == TireService.Instance.CarObjectType?.TypeId)?.Name;

            public ICommand SelectCommand { get; private set; }
            public ICommand SelectParentCarCommand { get; private set; }
            #endregion

            public TireStorageTireTableEntry(FTApiWorldObject tire)
            {
                Tire = tire;

                SelectCommand = new Command(Select);
                SelectParentCarCommand = new Command(SelectParentCar);
            }

            private void Select()
            {
                NavigationService.Instance.Object(Tire.InternalId);
            }

            private void SelectParentCar()
            {
                // Repeats the ParentCarName lookup, and with no car parent the command does
                // nothing.
                var parentCar = Tire?.Parents?.FirstOrDefault(x => x.Type != null && x.Type.TypeId == TireService.Instance.CarObjectType?.TypeId);
                if (parentCar != null)
                {
                    NavigationService.Instance.Object(parentCar.InternalId);
                }
            }
        }
    }
}
