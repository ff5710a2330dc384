namespace FastTrack_Mobile.ViewModel.SelectTaskViewModels
{
    /// <summary>
    /// The task picker's tab of object-group tasks, one section per group.
    /// </summary>
    public class SelectTaskGroupsViewModel : SelectTaskSectionsViewModel
    {
        public SelectTaskGroupsViewModel(TasksViewModel tasks) : base(tasks, t => t.Group?.GroupId, t => t.Group.Name)
        {
        }
    }
}
