namespace FastTrack_Mobile.ViewModel.SelectTaskViewModels
{
    /// <summary>
    /// The task picker's tab of object-type tasks, one section per type.
    /// </summary>
    public class SelectTaskTypesViewModel : SelectTaskSectionsViewModel
    {
        public SelectTaskTypesViewModel(TasksViewModel tasks) : base(tasks, t => t.Type?.TypeId, t => t.Type.Name)
        {
        }
    }
}
