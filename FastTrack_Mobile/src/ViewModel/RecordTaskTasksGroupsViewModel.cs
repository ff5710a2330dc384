/*
 * Builds a list of sections from the tasks in GlobalRecordService.Instance.TaskListWrite, one
 * section per task group, and opens the record screen for a task when it is tapped. OnReload first
 * awaits the base reload. It then groups every task that has a group by GroupId, optionally keeps
 * only the group given to the constructor, and appends the resulting sections to the caller's
 * list. OnItemSelectedAsync passes the chosen task and the stored world id to NavigationService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

// ReSharper disable CheckNamespace

namespace FastTrack_Mobile.ViewModel
{
    public class RecordTaskTasksGroupsViewModel : GroupListViewModel
    {
        private string WorldId { get; set; }
        private long GroupIdFilter { get; set; }

        /// <summary>
        /// A groupFilter of 0 (the default) or any negative value shows every group section. In
        /// this class, worldId is used only when a task is selected.
        /// </summary>
        public RecordTaskTasksGroupsViewModel(string worldId = null, long groupFilter = 0)
        {
            this.WorldId = worldId;
            this.GroupIdFilter = groupFilter;
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);

            if (GlobalRecordService.Instance.TaskListWrite == null) return;
            
            // The later orderby becomes the primary sort key, so sections are ordered by group
            // name. Because LINQ ordering is stable, groups with equal names keep the order given
            // by their first task's name. For example, groups named Halle and Büro give Büro
            // before Halle.
            var listOfGroups =
                from task in GlobalRecordService.Instance.TaskListWrite
                    where task.Group != null
                    group task by task.Group.GroupId
                    into newGroup
                    orderby newGroup.Select((x) => x.Name).First()
                    orderby newGroup.Select((x) => x.Group.Name).First()

                        select newGroup;

            var toAdd = new List<GroupItemViewModel<TextItemViewModel>>();

            foreach (var group in listOfGroups)
            {
                if (GroupIdFilter > 0 && group.Key != GroupIdFilter)
                {
                    continue;
                }

                var groupItemViewModel = new GroupItemViewModel<TextItemViewModel>
                {
                    TitleFunc = (objects) => ((objects as IEnumerable<TextItemViewModel>).First().Value
                        as FTApiTask).Group.Name,
                };

                foreach (var listItem in group)
                {
                    groupItemViewModel.Add((new TextItemViewModel(listItem)
                    {
                        TitleFunc = (val) => (val as FTApiTask)?.Name
                    }));
                }
                toAdd.Add(groupItemViewModel);
            }


            items.AddRange(toAdd);
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            NavigationService.Instance.RecordTask(item.Value as FTApiTask, this.WorldId);
        }
    }
}
