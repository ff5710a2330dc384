using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Lists the recordable tasks in one section per object type, optionally narrowed to a single
    /// type (a filter of 0 or less shows every type).
    /// </summary>
    public class RecordTaskTasksTypesViewModel : GroupListViewModel
    {
        private string WorldId { get; set; }
        private long TypeIdFilter { get; set; }

        public RecordTaskTasksTypesViewModel(string worldId = null, long typeFilter = 0)
        {
            WorldId = worldId;
            TypeIdFilter = typeFilter;
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);

            if (GlobalRecordService.Instance.TaskListWrite == null) return;

            // Sections sort by type name, ties by the name of their first task.
            var types = GlobalRecordService.Instance.TaskListWrite
                .Where(x => x.Type != null && (TypeIdFilter <= 0 || x.Type.TypeId == TypeIdFilter))
                .GroupBy(x => x.Type.TypeId)
                .OrderBy(x => x.First().Type.Name)
                .ThenBy(x => x.First().Name);

            foreach (var type in types)
            {
                var section = new GroupItemViewModel<TextItemViewModel> { TitleFunc = (objects) => type.First().Type.Name };
                section.AddRange(type.Select(task => new TextItemViewModel(task) { TitleFunc = (val) => (val as FTApiTask)?.Name }));
                items.Add(section);
            }
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            NavigationService.Instance.RecordTask(item.Value as FTApiTask, WorldId);
        }
    }
}
