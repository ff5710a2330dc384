/*
 * Builds the task picker for recording within a world from
 * GlobalRecordService.Instance.TaskListWrite. It lists one section per task type, then one per
 * task group, then a final "Allgemein" section holding the tasks that have neither a type nor a
 * group. OnReload awaits the base reload and returns early if there is no task list. Otherwise it
 * collects all sections in a local list and appends them to the caller's list in that order. A
 * task with both a type and a group is listed twice, once under its type and once under its group.
 * Selecting any entry hands that task and the stored world id to NavigationService.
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
    /// <summary>
    /// Showing all tasks for a type or a group or both for a world
    /// </summary>
    public class RecordTaskTasksListViewModel : GroupListViewModel
    {
        private string WorldId { get; set; }
        /// <summary>
        /// Follows the same rule as the group filter: 0 or less keeps every type section, and a
        /// positive value keeps only the section whose TypeId matches.
        /// </summary>
        private long TypeIdFilter { get; set; }
        /// <summary>
        /// A value of 0 or less shows every group section; a positive value keeps only that group.
        /// </summary>
        private long GroupIdFilter { get; set; }

        /// <summary>
        /// The defaults show every type and group section. worldId is passed on only when a task is
        /// selected.
        /// </summary>
        public RecordTaskTasksListViewModel(string worldId = null, long typeFilter = 0, long groupFilter = 0)
        {
            this.WorldId = worldId;
            this.TypeIdFilter = typeFilter;
            this.GroupIdFilter = groupFilter;
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);

            if (GlobalRecordService.Instance.TaskListWrite == null) return;

            var toAdd = new List<GroupItemViewModel<TextItemViewModel>>();


            // With two orderby clauses, the later one is the primary sort, so sections are ordered
            // by type name. Ties are ordered by the name of each type's first task, because LINQ
            // ordering is stable. For example, types Pumpe and Armatur give Armatur before Pumpe.
            var listOfTypes =
                from task in GlobalRecordService.Instance.TaskListWrite
                    where task.Type != null
                    group task by task.Type.TypeId
                    into newGroup
                    orderby newGroup.Select((x) => x.Name).First()
                    orderby newGroup.Select((x) => x.Type.Name).First()


                        select newGroup;

            GroupItemViewModel<TextItemViewModel> viewModel;

            foreach (var type in listOfTypes)
            {
                if (TypeIdFilter > 0 && type.Key != TypeIdFilter)
                {
                    continue;
                }

                var groupItemViewModel = new GroupItemViewModel<TextItemViewModel>
                {
                    TitleFunc = (objects) => ((objects as IEnumerable<TextItemViewModel>).First().Value
                        as FTApiTask).Type.Name,
                    SubtitleFunc = (objects) => "Aufgaben für Objekttyp"
                };

                foreach (var listItem in type)
                {
                    groupItemViewModel.Add((new TextItemViewModel(listItem)
                    {
                        TitleFunc = (val) => (val as FTApiTask)?.Name
                    }));
                }

                toAdd.Add(groupItemViewModel);
            }

            // Group sections are sorted the same way as the types, by group name first. The type
            // and group filters are applied independently. For example, with TypeIdFilter 0 and
            // GroupIdFilter 5, every type section is still shown along with group 5 only.
            var listOfGroups =
                from task in GlobalRecordService.Instance.TaskListWrite
                    where task.Group != null
                    group task by task.Group.GroupId
                    into newGroup
                    orderby newGroup.Select((x) => x.Name).First()
                    orderby newGroup.Select((x) => x.Group.Name).First()

                        select newGroup;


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
                    SubtitleFunc = (objects) => "Aufgaben für Objektgruppe"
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

            // This section is built and appended on every reload that has a task list, even when
            // it ends up empty, and neither filter narrows it.
            viewModel = new GroupItemViewModel<TextItemViewModel>
            {
                TitleFunc = (objects) => "Allgemein"
            };

            foreach (var task in GlobalRecordService.Instance.TaskListWrite)
            {
                // Only tasks that have neither a type nor a group are added here. A task therefore
                // never appears both in this section and in a type or group section.
                if (task.Type == null && task.Group == null)
                {
                    viewModel.Add(new TextItemViewModel(task)
                    {
                        TitleFunc = (val) => (val as FTApiTask)?.Name,
                        SubtitleFunc = (val) =>
                        {
                            var x = (val as FTApiTask);
                            var ret = "";
                            
                            if (x.Group != null)
                            {
                                ret += $"{x.Group.Name} ";
                            }

                            if (x.Type != null)
                            {
                                ret += $"{x.Type.Name}";
                            }

                            return ret;

                        }
                    });
                }
            }

            toAdd.Add(viewModel);


            items.AddRange(toAdd);
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            NavigationService.Instance.RecordTask(item.Value as FTApiTask, this.WorldId);
        }
    }
}
