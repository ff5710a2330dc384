using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.View
{
    public class WorldObjectActivityRecordsHistoryView : CalneZa.View.DSNavigationView
    {
        public WorldObjectActivityRecordsHistoryView(FTApiWorldObject worldObject) => throw new NotImplementedException("issue 9: Objects");
    }
}
