using System;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    public class RecordTaskTasksTypesViewModel : GroupListViewModel
    {
        public RecordTaskTasksTypesViewModel(string worldId = null, long typeFilter = 0) => throw new NotImplementedException("issue 10: Recording a task offline, uploading it, and locations");
    }

    public class RecordTaskViewModel : DSNavigationViewModel
    {
        public RecordTaskViewModel(FTApiTask task, string worldId) => throw new NotImplementedException("issue 10: Recording a task offline, uploading it, and locations");
    }
}
