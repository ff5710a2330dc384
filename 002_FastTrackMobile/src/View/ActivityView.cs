using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.View
{
    public class ActivityView : CalneZa.View.DSNavigationView
    {
        public ActivityView(FTApiActivity activity) => throw new NotImplementedException("issue 7: Tasks and activities");
    }
}
