using System;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    public class WorldObjectViewModel : DSNavigationViewModel
    {
        public FTApiWorldObject WorldObject { get; private set; }
        public System.Windows.Input.ICommand WorldIdsCommand { get; set; }
        public WorldObjectViewModel(long? objectId, string worldId, string worldIdDescription, FTApiWorldObject parentObject) => throw new NotImplementedException("issue 9: Objects");
    }

    public class WorldObjectWorldIdsViewModel : ListViewModel
    {
        public WorldObjectWorldIdsViewModel(FTApiWorldObject worldObject) => throw new NotImplementedException("issue 9: Objects");
    }

    public class WorldObjectTaskRecordsHistoryViewModel : DSNavigationViewModel
    {
        public WorldObjectTaskRecordsHistoryViewModel(FTApiWorldObject worldObject) => throw new NotImplementedException("issue 9: Objects");
    }

    public class WorldObjectTaskRecordsViewModel : ListViewModel
    {
        public WorldObjectTaskRecordsViewModel(FTApiWorldObject worldObject) => throw new NotImplementedException("issue 9: Objects");
    }

    public class WorldObjectTaskRecordViewModel : DSNavigationViewModel
    {
        public WorldObjectTaskRecordViewModel(FTApiTaskRecord taskRecord) => throw new NotImplementedException("issue 9: Objects");
    }
}
