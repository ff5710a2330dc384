using System;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;

namespace FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels
{
    public class TireViewModel : DSNavigationViewModel
    {
        public TireViewModel(FTApiWorldObject tire) => throw new NotImplementedException("issue 11: Tires");
    }

    public class CarViewModel : DSNavigationViewModel
    {
        public CarViewModel(FTApiWorldObject car) => throw new NotImplementedException("issue 11: Tires");
    }

    public class TireDetailsViewModel : DSNavigationViewModel
    {
        public TireDetailsViewModel(FTApiWorldObject tire) => throw new NotImplementedException("issue 11: Tires");
    }
}
