using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The group's rights on the tasks that have a key (object type or object group), in
    /// sections by that key; a tap changes a task's rights.
    /// </summary>
    public class UserGroupAuthorizationsSectionsViewModel : GroupListViewModel
    {
        private UserGroupAuthorizationsProvider Provider { get; set; }

        private Func<FTApiTask, long?> Key { get; set; }

        private Func<FTApiTask, string> SectionTitle { get; set; }

        protected UserGroupAuthorizationsSectionsViewModel(UserGroupAuthorizationsProvider provider, Func<FTApiTask, long?> key, Func<FTApiTask, string> sectionTitle)
        {
            Provider = provider;
            Key = key;
            SectionTitle = sectionTitle;
        }

        public override async Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            await base.OnReload(filter, items);
            items.AddRange(await Provider.Sections(Key, SectionTitle));
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            if (await Provider.Change(item.Value as FTApiTask))
                ReloadData();
        }
    }
}
