using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.View
{
    public class ActivitiesView : TextCellListView
    {
        public ActivitiesView() => throw new NotImplementedException("issue 7: Tasks and activities");
    }

    public class ActivityView : CalneZa.View.DSNavigationView
    {
        public ActivityView(FTApiActivity activity) => throw new NotImplementedException("issue 7: Tasks and activities");
    }

    public class LocationsView : TextCellListView
    {
        public LocationsView() => throw new NotImplementedException("issue 10: locations");
    }

    public class LocationNewView : CalneZa.View.DSNavigationView
    {
        public LocationNewView() => throw new NotImplementedException("issue 10: locations");
    }

    public class ObjectGroupObjectsView : TextCellListView
    {
        public ObjectGroupObjectsView(FTApiObjectGroup group) => throw new NotImplementedException("issue 8: Object types and object groups");
    }

    public class WorldObjectActivityRecordsHistoryView : CalneZa.View.DSNavigationView
    {
        public WorldObjectActivityRecordsHistoryView(FTApiWorldObject worldObject) => throw new NotImplementedException("issue 9: Objects");
    }
}
