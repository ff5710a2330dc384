using System;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel.SelectTaskViewModels
{
    public class SelectTaskTypesViewModel : GroupListViewModel
    {
        public Action<FTApiTaskShort> OnSelect { get; set; }
        public SelectTaskTypesViewModel(TasksViewModel tasks) => throw new NotImplementedException("issue 7: Tasks and activities");
    }

    public class SelectTaskGroupsViewModel : GroupListViewModel
    {
        public Action<FTApiTaskShort> OnSelect { get; set; }
        public SelectTaskGroupsViewModel(TasksViewModel tasks) => throw new NotImplementedException("issue 7: Tasks and activities");
    }

    public class SelectTaskAllViewModel : ListViewModel
    {
        public Action<FTApiTaskShort> OnSelect { get; set; }
        public SelectTaskAllViewModel(TasksViewModel tasks) => throw new NotImplementedException("issue 7: Tasks and activities");
    }
}
