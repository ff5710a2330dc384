/*
 * Lists the tasks that belong to neither an object type nor an object group, turning each into a
 * row through the shared provider. A tap asks the provider to change that task's rights, and the
 * list reloads only when the provider reports a change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The group's rights on the general tasks (neither object type nor object group); a tap
    /// changes a task's rights.
    /// </summary>
    public class UserGroupAuthorizationsAllViewModel : ListViewModel
    {
        private UserGroupAuthorizationsProvider Provider { get; set; }

        public UserGroupAuthorizationsAllViewModel(UserGroupAuthorizationsProvider provider)
        {
            Provider = provider;
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);
            // A null task list from the provider becomes empty, so the filter below cannot throw.
            var tasks = await Provider.GetTasks() ?? new List<FTApiTask>();
            return tasks.Where(x => x.Type == null && x.Group == null).Select(Provider.Item).ToList();
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            if (await Provider.Change(item.Value as FTApiTask))
                ReloadData();
        }
    }
}
