/*
 * Base for the task picker tabs that show tasks in sections. A subclass passes the key function
 * that groups the tasks and the function that titles each section. Reloading appends the sections
 * built by TasksViewModel.Sections from the shared provider's tasks. A tap passes the chosen task
 * to OnSelect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel.SelectTaskViewModels
{
    /// <summary>
    /// A task picker tab in sections (by object type or object group, as key picks); a tap hands
    /// the task to OnSelect.
    /// </summary>
    public abstract class SelectTaskSectionsViewModel : GroupListViewModel
    {
        private TasksViewModel TasksProvider { get; set; }
        /// <summary>
        /// Gives the ID used to put a task into a section, for example the ID of its type or group.
        /// </summary>
        private Func<FTApiTaskShort, long?> Key { get; set; }
        private Func<FTApiTaskShort, string> SectionTitle { get; set; }

        public Action<FTApiTaskShort> OnSelect { get; set; }

        protected SelectTaskSectionsViewModel(TasksViewModel tasks, Func<FTApiTaskShort, long?> key, Func<FTApiTaskShort, string> sectionTitle)
        {
            TasksProvider = tasks;
            Key = key;
            SectionTitle = sectionTitle;
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);
            // Appends to the list the caller passed in, after the base reload has run on it.
            items.AddRange(TasksViewModel.Sections(await TasksProvider.GetTasks(), Key, SectionTitle));
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // The row's value is the task, handed on unchanged; without a handler nothing happens.
            OnSelect?.Invoke(item.Value as FTApiTaskShort);
        }
    }
}
