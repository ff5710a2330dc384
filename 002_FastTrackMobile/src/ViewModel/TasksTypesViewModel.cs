using System;
using CalneZa.Model;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    public class TasksTypesViewModel : GroupListViewModel
    {
        public IDSAsyncCommand NewTaskCommand { get; set; }

        public TasksTypesViewModel(TasksViewModel tasks) => throw new NotImplementedException("issue 7: Tasks and activities");
    }
}
