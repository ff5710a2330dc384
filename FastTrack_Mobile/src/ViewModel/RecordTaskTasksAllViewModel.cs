/*
 * Lists the tasks from GlobalRecordService's write task list that have neither a type nor a group,
 * and opens the record-task page for the chosen task, forwarding an optional world id.
 */
using CalneZa.Model;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class RecordTaskTasksAllViewModel : ListViewModel
    {
        private string WorldId { get; set; }

        /// <summary>
        /// worldId defaults to null and is forwarded unchanged to every RecordTask navigation.
        /// </summary>
        public RecordTaskTasksAllViewModel(string worldId = null)
        {
            WorldId = worldId;
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            List<TextItemViewModel> items = new List<TextItemViewModel>();

            // If the service has no write task list, the page shows an empty list.
            if (GlobalRecordService.Instance.TaskListWrite != null)
            {
                foreach (Model.ApiResult.FTApiTask task in GlobalRecordService.Instance.TaskListWrite)
                {
                    // Tasks with a type or a group are skipped.
                    if (task.Type == null && task.Group == null)
                    {
                        items.Add(new TextItemViewModel(task)
                        {
                            TitleFunc = (val) => (val as Model.ApiResult.FTApiTask)?.Name,
                            SubtitleFunc = (val) =>
                            {
                                // The subtitle is the group name plus a space, followed by the
                                // type name; for example, group "A" with type "B" gives "A B", and
                                // when both are missing it gives "".
                                Model.ApiResult.FTApiTask task = val as Model.ApiResult.FTApiTask;
                                string s = "";
                                if (task.Group != null)
                                {
                                    s += task.Group.Name + " ";
                                }
                                if (task.Type != null)
                                {
                                    s += task.Type.Name;
                                }
                                return s;
                            },
                        });
                    }
                }
            }

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            // The selected task is passed to NavigationService together with the stored WorldId.
            NavigationService.Instance.RecordTask(item.Value as Model.ApiResult.FTApiTask, WorldId);
        }
    }
}
