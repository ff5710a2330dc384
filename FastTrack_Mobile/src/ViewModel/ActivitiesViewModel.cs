/*
 * Backs a list screen of activities: OnReload fetches them from the API service and wraps each in
 * a TextItemViewModel titled with the activity's name, with an options button only for admin
 * users. Selecting an item navigates to that activity. The options action offers deletion, and
 * NewActivityCommand prompts for a name and creates an activity. Both creation and deletion call
 * ReloadData afterwards so the list is fetched again from the server. Each API call sits between
 * the app's ShowLoading and HideLoading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ActivitiesViewModel : ListViewModel
    {
        #region Properties
        public IDSAsyncCommand NewActivityCommand { get; set; }
        #endregion

        public ActivitiesViewModel()
        {
            NewActivityCommand = new DSAsyncCommand(NewActivity, null);
        }

        /// <summary>
        /// The base reload runs first. If ActivityList returns null, the result is an empty list
        /// rather than an error.
        /// </summary>
        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            var items = new List<TextItemViewModel>();
            List<FTApiActivity> activities = await FTApiService.Instance.ActivityList();
            if (activities != null)
            {
                foreach (FTApiActivity a in activities)
                {
                    // TitleFunc receives the wrapped value, so each title comes from the
                    // activity's Name. HasOptions is false when no user is logged in.
                    items.Add(new TextItemViewModel(a)
                    {
                        TitleFunc = (val) => { return (val as FTApiActivity)?.Name; },
                        HasOptions = (Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN
                    });
                }
            }

            await (Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // Value holds the FTApiActivity that OnReload wrapped in this TextItemViewModel.
            FTApiActivity activity = item.Value as FTApiActivity;
            NavigationService.Instance.Activity(activity);
        }

        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            string[] options = new string[] { "Activity löschen" };
            string result = await DSAlertView.ShowActionAlertAsync((item.Value as FTApiActivity)?.Name, "Abbrechen", null, options);

            // Cancelling returns the cancel text or nothing, neither of which is in options, so
            // only the delete choice goes on to the API call.
            if (options.Contains(result))
            {
                await (Application.Current as App).ShowLoading();

                var deleted = await FTApiService.Instance.ActivityDelete((item.Value as FTApiActivity).ActivityId);
                if (deleted == true)
                {
                    UserDialogs.Instance.Alert("Die Activity wurde gelöscht");
                }
                else
                {
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }

                await (Application.Current as App).HideLoading();

                // Reloads the list after either alert, whether or not the delete succeeded.
                ReloadData();
            }
        }

        private async Task NewActivity()
        {
            PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig()
            {
                InputType = Acr.UserDialogs.InputType.Name,
                OkText = "Activity anlegen",
                CancelText = "Abbrechen",
                Title = "Namen eingeben"
            });

            // The duplicate check is an exact, case-sensitive match against the names currently
            // loaded in Items. For example, "Run" is blocked while "Run" is listed, but "run" is
            // not. Input that fails any check ends without a message.
            if (result.Ok && // User hat nicht abgebrochen
                !string.IsNullOrWhiteSpace(result.Text) && // User hat einen Wert eingegeben
                Items.Where(item => (item.Value as FTApiActivity)?.Name.Equals(result.Text) == true).Any() == false) // Der Activity Name existiert noch nicht
            {
                string name = result.Text;

                await (Application.Current as App).ShowLoading();

                FTApiActivity activity = await FTApiService.Instance.ActivityNew(name);

                await (Application.Current as App).HideLoading();

                // A null activity means creation failed. In that case no alert is shown and the
                // list is not reloaded.
                if (activity != null)
                {
                    UserDialogs.Instance.Alert("Die Activity wurde erfolgreich angelegt", name);
                    ReloadData();
                }
            }
        }
    }
}
