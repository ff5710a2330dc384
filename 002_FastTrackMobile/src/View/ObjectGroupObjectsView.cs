using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;

namespace FastTrack_Mobile.View
{
    public class ObjectGroupObjectsView : TextCellListView
    {
        public ObjectGroupObjectsView(FTApiObjectGroup group) => throw new NotImplementedException("issue 8: Object types and object groups");
    }
}
