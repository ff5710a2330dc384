/*
 * Backs a detail screen for one object group. It loads the group and its links from FTApiService,
 * lets the user add or remove links to other groups, and can open the group's objects. All loading
 * goes through ReloadData: OnAppear starts it without awaiting, and AddLink and RemoveLink await
 * it at their end whatever the outcome, so the screen is fetched fresh after every edit attempt.
 * ObjectGroup is the state that Name, Type and the Objects navigation share; it is null before the
 * first load and again after a failed one.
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
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ObjectGroupViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Set once in the constructor. It identifies the group in every API call here and is left
        /// out of the link picker.
        /// </summary>
        private long ObjectGroupId { get; set; }

        private FTApiObjectGroup ObjectGroup { get; set; }

        public DSObservableRangeCollection<FTApiObjectGroupShort> Links { get; private set; } = new DSObservableRangeCollection<FTApiObjectGroupShort>();

        public DSObservableRangeCollection<FTApiObjectGroup> LinkingObjectGroups { get; private set; } = new DSObservableRangeCollection<FTApiObjectGroup>();

        public string Name { get { return ObjectGroup?.Name; } }

        /// <summary>
        /// Null while no group is loaded.
        /// </summary>
        public string Type { get { return ObjectGroup?.Type.Name; } }

        public ICommand AddLinkCommand { get; set; }

        public ICommand RemoveLinkCommand { get; set; }

        public ICommand ObjectsCommand { get; set; }

        public ObjectGroupViewModel(long id)
        {
            ObjectGroupId = id;

            AddLinkCommand = new DSAsyncCommand(AddLink);
            RemoveLinkCommand = new DSAsyncCommand<FTApiObjectGroupShort>(RemoveLink);
            ObjectsCommand = new Command(Objects);
        }

        public override void OnAppear()
        {
            base.OnAppear();

            // Not awaited, so the view appears at once and the loading overlay covers the fetch.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            // Replaces the whole cached group, so a failed fetch (null) also blanks Name and Type
            // and the target of the Objects command.
            ObjectGroup = await FTApiService.Instance.ObjectGroupInfo(ObjectGroupId, -1, -1);

            if (ObjectGroup == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abrufen der Objektgruppe ist ein Fehler aufgetreten");
            }
            else
            {
                // Both collections are replaced only on success; after a failure they keep what
                // the last good load showed.
                Links.ReplaceRange(ObjectGroup.Links);

                List<FTApiObjectGroup> parentGroups = new List<FTApiObjectGroup>();

                // Parent groups are fetched one at a time in id order. Ids whose fetch returns
                // null are dropped silently, so LinkingObjectGroups can be shorter than
                // LinkingObjectGroupIds.
                foreach (long l in ObjectGroup.LinkingObjectGroupIds)
                {
                    FTApiObjectGroup parentGroup = await FTApiService.Instance.ObjectGroupInfo(l, -1, -1);
                    if (parentGroup != null)
                    {
                        parentGroups.Add(parentGroup);
                    }
                }

                LinkingObjectGroups.ReplaceRange(parentGroups);
            }

            // A null property name tells bindings that every property changed, which refreshes
            // Name and Type after ObjectGroup was swapped.
            OnPropertyChanged(null);

            await (Xamarin.Forms.Application.Current as App).HideLoading();
        }

        private async Task AddLink()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            List<FTApiObjectGroupShort> objectGroups = await FTApiService.Instance.ObjectGroupList();
            if (objectGroups == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abrufen der Objektgruppen ist ein Fehler aufgetreten");
            }
            else if (objectGroups.Count == 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Bitte legen Sie zunächst eine Objektgruppe an");
            }

            // Loading is hidden here on every path, before any picker is shown.
            await (Xamarin.Forms.Application.Current as App).HideLoading();

            if (objectGroups?.Count > 0)
            {
                // The current group is filtered out so it cannot be linked to itself; e.g. groups
                // 1, 2 and 3 viewed from group 2 offer only 1 and 3.
                FTApiObjectGroupShort[] groups = objectGroups.Where(x => x.GroupId != ObjectGroupId).ToArray();
                string[] groupStrings = groups.Select(x => x.Name).ToArray();

                string selectedGroupString = await DSAlertView.ShowActionAlertAsync("Objektgruppe auswählen", "Abbrechen", null, groupStrings);
                // The chosen label is mapped back by exact name, so with duplicate names the first
                // match wins; an answer that matches no name sends no request.
                FTApiObjectGroupShort selectedGroup = groups.Where(x => x.Name.Equals(selectedGroupString)).FirstOrDefault();

                if (selectedGroup != null)
                {
                    await (Xamarin.Forms.Application.Current as App).ShowLoading();

                    bool? result = await FTApiService.Instance.ObjectGroupAddLinkedGroup(ObjectGroupId, selectedGroup.GroupId);

                    if (result != true)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                    }

                    await (Xamarin.Forms.Application.Current as App).HideLoading();
                }
            }

            // Runs on every path, including cancel and a failed add.
            await ReloadData();
        }

        private async Task RemoveLink(FTApiObjectGroupShort linkedGroup)
        {
            String[] values = new string[]
            {
                    "Verknüpfung löschen",
            };

            string res = await DSAlertView.ShowActionAlertAsync("Fortfahren?\nVerknüpfung zu " + linkedGroup.Name + " wird entfernt", "Abbrechen", null, values);

            // Only the single delete label proceeds. Any other returned value, such as from
            // cancelling, skips the API call but still reloads.
            if (values.Contains(res))
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                bool? result = await FTApiService.Instance.ObjectGroupRemoveLinkedGroup(ObjectGroupId, linkedGroup.GroupId);

                if (result != true)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }

                await (Xamarin.Forms.Application.Current as App).HideLoading();
            }

            await ReloadData();
        }

        private void Objects()
        {
            // Passes the cached full group, which is null if no load has succeeded.
            NavigationService.Instance.ObjectGroupObjects(ObjectGroup);
        }
    }
}
