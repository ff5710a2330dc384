using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The task list shared by the tabs of the task screen and of the task picker: loaded once and
    /// kept until a tab asks for a reload.
    /// </summary>
    public class TasksViewModel : DSNavigationViewModel
    {
        private List<FTApiTaskShort> Tasks { get; set; }

        /// <summary>
        /// The cached tasks, loaded the first time, after a failed load or when reload is true;
        /// null when loading failed.
        /// </summary>
        public async Task<List<FTApiTaskShort>> GetTasks(bool reload = false)
        {
            if (Tasks == null || reload)
            {
                await (Application.Current as App).ShowLoading();
                Tasks = (await FTApiService.Instance.TaskListFull())?.ToList<FTApiTaskShort>();
                await (Application.Current as App).HideLoading();

                if (Tasks == null)
                {
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }
            }
            return Tasks;
        }

        /// <summary>
        /// One section per object type or object group (as key picks it, tasks without one left
        /// out), ordered by the section's name.
        /// </summary>
        internal static List<GroupItemViewModel<TextItemViewModel>> Sections(List<FTApiTaskShort> tasks, Func<FTApiTaskShort, long?> key, Func<FTApiTaskShort, string> title, bool hasOptions = false)
        {
            var sections = new List<GroupItemViewModel<TextItemViewModel>>();
            foreach (var g in (tasks ?? new List<FTApiTaskShort>()).Where(t => key(t) != null).GroupBy(key).OrderBy(g => title(g.First())))
            {
                var section = new GroupItemViewModel<TextItemViewModel> { TitleFunc = _ => title(g.First()) };
                section.AddRange(g.Select(t => Row(t, hasOptions)));
                sections.Add(section);
            }
            return sections;
        }

        internal static TextItemViewModel Row(FTApiTaskShort task, bool hasOptions = false) =>
            new TextItemViewModel(task) { TitleFunc = val => (val as FTApiTaskShort)?.Name, HasOptions = hasOptions };
    }
}
