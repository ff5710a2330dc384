using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;
using AuthorizationType = FastTrack_Mobile.Model.ApiResult.FTApiUserGroupAuthorization.AuthorizationType;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The tasks and one user group's rights on them, shared by the three tabs of the
    /// authorizations screen: answers each task's state and changes it on the server.
    /// </summary>
    public class UserGroupAuthorizationsProvider
    {
        private static readonly string[] States = { "Lesen und Schreiben", "Nur Lesen", "Keine Berechtigung" };

        private FTApiUserGroup UserGroup { get; set; }

        private List<FTApiTask> Tasks { get; set; }

        private Task loading;

        public UserGroupAuthorizationsProvider(FTApiUserGroup userGroup)
        {
            UserGroup = userGroup;
        }

        /// <summary>
        /// The tasks by name, loaded with the group's rights on first use (again after a failed
        /// load); null when they could not be loaded.
        /// </summary>
        public async Task<List<FTApiTask>> GetTasks()
        {
            if (Tasks == null && (loading == null || loading.IsCompleted))
                loading = Load();
            await loading;
            return Tasks;
        }

        /// <summary>
        /// Fetches the tasks and the group's rights; on failure the last loaded data stays.
        /// </summary>
        private async Task Load()
        {
            await (Application.Current as App).ShowLoading();

            var tasks = await FTApiService.Instance.TaskListFull();
            var group = tasks == null ? null : await FTApiService.Instance.UserGroupInfo(UserGroup.GroupId);
            if (group == null)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
            else
            {
                UserGroup = group;
                Tasks = tasks.OrderBy(x => x.Name).ToList();
            }

            await (Application.Current as App).HideLoading();
        }

        private bool Has(FTApiTaskShort task, AuthorizationType type) =>
            UserGroup.Authorizations?.Any(x => x.Task?.TaskId == task.TaskId && x.Type == type) == true;

        /// <summary>
        /// The group's state on the task; without the read right it counts as none.
        /// </summary>
        public string State(FTApiTaskShort task) =>
            States[Has(task, AuthorizationType.Read) ? (Has(task, AuthorizationType.Write) ? 0 : 1) : 2];

        /// <summary>
        /// A row of the task with its state as subtitle.
        /// </summary>
        public TextItemViewModel Item(FTApiTask task) => new TextItemViewModel(task)
        {
            TitleFunc = (val) => (val as FTApiTask)?.Name,
            SubtitleFunc = (val) => State(val as FTApiTask)
        };

        /// <summary>
        /// The tasks that have a key, in sections by key, each titled from its first task.
        /// </summary>
        public async Task<List<GroupItemViewModel<TextItemViewModel>>> Sections(Func<FTApiTask, long?> key, Func<FTApiTask, string> title)
        {
            var sections = new List<GroupItemViewModel<TextItemViewModel>>();
            foreach (var tasks in (await GetTasks() ?? new List<FTApiTask>()).Where(x => key(x) != null).GroupBy(key))
            {
                var section = new GroupItemViewModel<TextItemViewModel> { TitleFunc = (val) => title(tasks.First()) };
                section.AddRange(tasks.Select(Item));
                sections.Add(section);
            }
            return sections.OrderBy(x => x.Title).ToList();
        }

        /// <summary>
        /// Offers the three states for the task and applies the chosen one; answers whether the
        /// rights were changed (false on cancel or when the state stayed).
        /// </summary>
        public async Task<bool> Change(FTApiTaskShort task)
        {
            var index = Array.IndexOf(States, await DSAlertView.ShowActionAlertAsync(task.Name, "Abbrechen", null, States));
            if (index < 0 || States[index] == State(task))
                return false;

            await (Application.Current as App).ShowLoading();

            // Read for both reading states, write only for the first; a failed call stops there.
            if (!await Set(task, AuthorizationType.Read, index < 2) || !await Set(task, AuthorizationType.Write, index == 0))
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Application.Current as App).HideLoading();

            await Load();
            return true;
        }

        private async Task<bool> Set(FTApiTaskShort task, AuthorizationType type, bool wanted)
        {
            if (Has(task, type) == wanted)
                return true;
            var result = wanted
                ? await FTApiService.Instance.UserGroupAuthorize(UserGroup.GroupId, task.TaskId, type)
                : await FTApiService.Instance.UserGroupUnauthorize(UserGroup.GroupId, task.TaskId, type);
            return result == true;
        }

        /// <summary>
        /// Gives the group read and write rights on every task, then reloads.
        /// </summary>
        public Task AuthorizeAll() => ChangeAll(FTApiService.Instance.UserGroupAuthorizeAll);

        /// <summary>
        /// Takes every right from the group, then reloads.
        /// </summary>
        public Task UnauthorizeAll() => ChangeAll(FTApiService.Instance.UserGroupUnauthorizeAll);

        private async Task ChangeAll(Func<long, Task<bool?>> change)
        {
            await (Application.Current as App).ShowLoading();

            if (await change(UserGroup.GroupId) != true)
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

            await (Application.Current as App).HideLoading();

            await Load();
        }
    }
}
