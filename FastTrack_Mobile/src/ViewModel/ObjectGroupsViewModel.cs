/*
 * Drives the object group list. OnReload fetches all groups, sorts them and wraps each in a
 * TextItemViewModel, and selection, per-item options and the new-group command then act on those
 * items. The options flow either moves all objects into another group of the same type or deletes
 * the group. NewObjectGroup walks through choosing a type, prompting for a name and creating the
 * group. Several steps look up the base class's Items by display name, so group names act as the
 * key both for picker answers and for the duplicate check on new names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ObjectGroupsViewModel : ListViewModel
    {
        public IDSAsyncCommand NewObjectGroupCommand { get; set; }

        public ObjectGroupsViewModel()
        {
            NewObjectGroupCommand = new DSAsyncCommand(NewObjectGroup);
        }

        /// <summary>
        /// Returns an empty list when the fetch fails; no alert is shown in that case.
        /// </summary>
        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            List<TextItemViewModel> items = new List<TextItemViewModel>();

            List<FTApiObjectGroupShort> result = await FTApiService.Instance.ObjectGroupList();

            if (result != null)
            {
                // Orders by type name, then by group name within a type, using culture-sensitive
                // string CompareTo; e.g. (Lager,B), (Fahrzeug,Z), (Lager,A) becomes (Fahrzeug,Z),
                // (Lager,A), (Lager,B).
                result.Sort((a, b) =>
                {
                    int c = a.Type.Name.CompareTo(b.Type.Name);
                    if (c == 0)
                        c = a.Name.CompareTo(b.Name);
                    return c;
                });

                foreach (FTApiObjectGroupShort g in result)
                {
                    // Title and subtitle are read from the stored value through the funcs rather
                    // than copied. Options are enabled only when the current user is an admin, and
                    // stay off when no user is set.
                    items.Add(new TextItemViewModel(g)
                    {
                        TitleFunc = (val) => (val as FTApiObjectGroupShort)?.Name,
                        SubtitleFunc = (val) => (val as FTApiObjectGroupShort)?.Type.Name,
                        HasOptions = (Xamarin.Forms.Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN,
                    });
                }
            }

            await (Xamarin.Forms.Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            // Value holds the FTApiObjectGroupShort that OnReload wrapped.
            FTApiObjectGroupShort data = item.Value as FTApiObjectGroupShort;
            NavigationService.Instance.ObjectGroup(data);
        }

        public async override Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            FTApiObjectGroupShort groupFrom = item.Value as FTApiObjectGroupShort;

            string[] itemAlerts = new string[]
            {
                "Alle Objekte verschieben",
                "Objektgruppe löschen"
            };

            string choice = await DSAlertView.ShowActionAlertAsync((item.Value as FTApiObjectGroupShort)?.Name, "Abbrechen", null, itemAlerts);

            // Array.IndexOf gives 0 or 1 for the two labels and -1 for anything else, such as a
            // cancel answer, which falls through both branches and does nothing.
            if (Array.IndexOf(itemAlerts, choice) == 0)
            {
                // Moving requires HasPermissions. The check runs after the choice, so the dialog
                // still opens for users without it.
                if (!(Xamarin.Forms.Application.Current as App).HasPermissions)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Bearbeitungsfunktionen deaktiviert", "Fehlende Berechtigung");

                    return;
                }

                // Targets are all listed groups whose TypeId equals the source's, compared with
                // null propagation so that groups without a type match each other. The source
                // group itself is among them.
                string[] targetGroupNames = Items.Where(x => (x.Value as FTApiObjectGroupShort).Type?.TypeId == groupFrom.Type?.TypeId).Select(x => (x.Value as FTApiObjectGroupShort).Name).ToArray();

                string groupName = await DSAlertView.ShowActionAlertAsync("Objekte in folgende Gruppe verschieben", "Abbrechen", null, targetGroupNames);
                // Resolved by exact name against Items; with duplicate names, the first item in
                // sorted order wins.
                FTApiObjectGroupShort groupTo = Items.Where(x => (x.Value as FTApiObjectGroupShort).Name.Equals(groupName)).Select(x => x.Value as FTApiObjectGroupShort).FirstOrDefault();

                if (groupTo != null)
                {
                    await (Xamarin.Forms.Application.Current as App).ShowLoading();

                    // The device's current latitude and longitude from LocationService are sent
                    // along with the move.
                    bool? result = await FTApiService.Instance.ObjectGroupMoveObjects(groupFrom.GroupId, groupTo.GroupId, LocationService.Instance.CurrentLatitude,
                        LocationService.Instance.CurrentLongitude);

                    if (result == true)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert("Vorgang erfolgreich", "Alle Objekte der Gruppe " + groupFrom.Name + " wurden in die Gruppe " + groupTo.Name + " verschoben.");
                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                    }

                    await (Xamarin.Forms.Application.Current as App).HideLoading();
                }
            }
            else if (Array.IndexOf(itemAlerts, choice) == 1)
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                // Deletion is offered to anyone who can open the options, with no HasPermissions
                // check on this branch.
                bool? result = await FTApiService.Instance.ObjectGroupDelete((item.Value as FTApiObjectGroupShort).GroupId, false);

                if (result == true)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Die Objektgruppe wurde gelöscht");
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                // The list is refreshed whether or not the delete succeeded.
                ReloadData();
            }
        }

        private async Task NewObjectGroup()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            List<FTApiObjectTypeShort> objectTypes = await FTApiService.Instance.ObjectTypeList();

            // Unlike AddLink on the detail screen, loading is hidden before any alert here.
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            if (objectTypes == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abrufen der Daten ist ein Fehler aufgetreten");
            }
            else if (objectTypes.Count == 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Bitte legen Sie zunächst mindestens einen Objekttyp an");
            }

            if (objectTypes?.Count > 0)
            {
                string[] typeStrings = objectTypes.Select(x => x.Name).ToArray();

                string selectedTypeString = await DSAlertView.ShowActionAlertAsync("Objekttyp der neuen Gruppe auswählen", "Abbrechen", null, typeStrings);
                // An answer that matches no type name, such as cancel, ends the flow.
                FTApiObjectTypeShort selectedType = objectTypes.Where(x => x.Name.Equals(selectedTypeString)).FirstOrDefault();

                if (selectedType != null)
                {
                    Acr.UserDialogs.PromptResult pResult = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig()
                    {
                        InputType = Acr.UserDialogs.InputType.Name,
                        OkText = "Objektgruppe anlegen",
                        CancelText = "Abbrechen",
                        Title = "Namen eingeben",
                    });

                    // Creation goes ahead only if the prompt was confirmed, the text is not blank,
                    // and no listed group has exactly this name (case-sensitive). Otherwise the
                    // flow ends with no message.
                    if (pResult.Ok && !string.IsNullOrWhiteSpace(pResult.Text) && !Items.Where(item => (item.Value as FTApiObjectGroupShort)?.Name.Equals(pResult.Text) == true).Any())
                    {
                        string name = pResult.Text;

                        await (Xamarin.Forms.Application.Current as App).ShowLoading();

                        // Sends the prompt text untrimmed, together with the chosen type's id.
                        FTApiObjectGroupShort result = await FTApiService.Instance.ObjectGroupNew(name, selectedType.TypeId);

                        await (Xamarin.Forms.Application.Current as App).HideLoading();

                        // A null result ends silently, with no alert and no refresh.
                        if (result != null)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Alert("Die Objektgruppe wurde erfolgreich angelegt", name);

                            ReloadData();
                        }
                    }
                }
            }
        }
    }
}
