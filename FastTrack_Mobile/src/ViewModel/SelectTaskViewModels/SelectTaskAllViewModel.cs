/*
 * One tab of the task picker: it lists only the tasks that have neither a type nor a group, taken
 * from the shared TasksViewModel. A tap passes the chosen task to OnSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel.SelectTaskViewModels
{
    /// <summary>
    /// The task picker's tab of general tasks (neither type nor group); a tap hands the task to
    /// OnSelect.
    /// </summary>
    public class SelectTaskAllViewModel : ListViewModel
    {
        private TasksViewModel TasksProvider { get; set; }

        public Action<FTApiTaskShort> OnSelect { get; set; }

        public SelectTaskAllViewModel(TasksViewModel tasks)
        {
            TasksProvider = tasks;
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);
            var tasks = await TasksProvider.GetTasks();
            // When the provider returns null, the list is null too; rows are formatted by
            // TasksViewModel.Row.
            return tasks?.Where(t => t.Type == null && t.Group == null).Select(t => TasksViewModel.Row(t)).ToList();
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // Nothing happens when no handler is set.
            OnSelect?.Invoke(item.Value as FTApiTaskShort);
        }
    }
}
