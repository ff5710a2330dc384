using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.View
{
    public class LocationsView : TextCellListView
    {
        public LocationsView() => throw new NotImplementedException("issue 10: locations");
    }
}
