using System;
using CalneZa.Model;

namespace FastTrack_Mobile.ViewModel
{
    public class TaskViewModel : DSNavigationViewModel
    {
        public TaskViewModel(long id) => throw new NotImplementedException("issue 7: Tasks and activities");
    }
}
