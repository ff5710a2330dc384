using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;

namespace FastTrack_Mobile.ViewModel
{
    public class TasksViewModel : DSNavigationViewModel
    {
        public Task<List<FTApiTaskShort>> GetTasks(bool reload = false) => throw new NotImplementedException("issue 7: Tasks and activities");
    }
}
