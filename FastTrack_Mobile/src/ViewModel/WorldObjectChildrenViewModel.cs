/*
 * Shows an object's parent and child links and lets the user add a child by scanning a world id or
 * unlink an existing child. OnAppear starts ReloadData without awaiting it. ReloadData refetches
 * the object, refills Parents and Children and raises HasParents and HasChildren. Adding and
 * unlinking send the current location from LocationService, show an alert when the service does
 * not return true, and then reload. Tapping a parent or child opens that object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Acr.UserDialogs;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using CalneZa.Model;
using CalneZa.View;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class WorldObjectChildrenViewModel : DSNavigationViewModel
    {
        private long ObjectId { get; set; }

        private FTApiWorldObject WorldObject { get; set; }

        public ICommand ParentSelectedCommand { get; set; }
        public IDSAsyncCommand NewChildCommand { get; set; }
        public ICommand ChildSelectedCommand { get; set; }
        public ICommand ChildOptionsCommand { get; set; }


        /// <summary>
        /// True only when the signed-in user may assign objects and this object's type is a parent
        /// type; ReloadData does not raise this property, so bindings do not see a later change.
        /// </summary>
        public bool CanEditObjectAssignments { get { return (Application.Current as App).CurrentUser?.ObjectAssignmentEnabled == true && WorldObject?.Type?.IsParentObject == true; } }

        /// <summary>
        /// A null list compares as false, so HasParents is false both for a missing list and for an
        /// empty one.
        /// </summary>
        public bool HasParents { get { return WorldObject?.Parents?.Length > 0; } }

        public bool HasChildren { get { return WorldObject?.Children?.Length > 0; } }

        public DSObservableRangeCollection<FTApiWorldObjectParent> Parents { get; set; } = new DSObservableRangeCollection<FTApiWorldObjectParent>();

        public DSObservableRangeCollection<FTApiWorldObjectChild> Children { get; set; } = new DSObservableRangeCollection<FTApiWorldObjectChild>();

        public WorldObjectChildrenViewModel(FTApiWorldObject worldObject)
        {
            this.ObjectId = worldObject.InternalId;
            this.WorldObject = worldObject;

            this.ParentSelectedCommand = new Command<FTApiWorldObjectParent>(ParentSelected);
            this.NewChildCommand = new DSAsyncCommand(NewChild);
            this.ChildSelectedCommand = new Command<FTApiWorldObjectChild>(ChildSelected);
            // The tapped child arrives as the command parameter.
            this.ChildOptionsCommand = new DSAsyncCommand<FTApiWorldObjectChild>(ChildOptionsAsync);
        }

        public override void OnAppear()
        {
            base.OnAppear();

            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        public async Task ReloadData()
        {
            await (Xamarin.Forms.Application.Current as App).ShowLoading();

            this.WorldObject = await FTApiService.Instance.ObjectInfo(this.ObjectId) ?? this.WorldObject;

            // A failed fetch keeps the known object, so the lists and flags stay as they were;
            // only an object with WorldIds fills the lists.
            if (this.WorldObject?.WorldIds != null)
            {
                Parents.Clear();
                if (WorldObject.Parents?.Length > 0)
                    Parents.AddRange(WorldObject.Parents);

                Children.Clear();
                if (WorldObject.Children?.Length > 0)
                    Children.AddRange(WorldObject.Children);
            }

            await (Xamarin.Forms.Application.Current as App).HideLoading();

            // Raised after the lists are refilled so views bound to these flags reread them.
            OnPropertyChanged("HasParents");
            OnPropertyChanged("HasChildren");
        }

        private void ParentSelected(FTApiWorldObjectParent parent)
        {
            // Only the parent's id is passed, so the target page loads that object itself.
            NavigationService.Instance.Object(parent.InternalId, null, null, null);
        }

        private void ChildSelected(FTApiWorldObjectChild child)
        {
            // Unlike the parent case, the current object is passed along as worldObject.
            NavigationService.Instance.Object(child.InternalId, null, null, worldObject: this.WorldObject);
        }

        public async Task ChildOptionsAsync(FTApiWorldObjectChild child)
        {
            var values = new string[]
            {
                "Verknüpfung lösen"
            };
            // The child's name titles the option sheet.
            var result = await DSAlertView.ShowActionAlertAsync(child.Name, "Abbrechen", null, values);

            if (values.Contains(result))
            {
                var deleteValue = "Verknüpfung lösen";

                // A second sheet asks for confirmation; its only button besides cancel carries the
                // same label, and only that answer proceeds.
                var confirm = await DSAlertView.ShowActionAlertAsync("Fortfahren?", "Abbrechen", deleteValue, null);
                if (confirm == deleteValue)
                {
                    await (Xamarin.Forms.Application.Current as App).ShowLoading();

                    // The unlink carries the current coordinates.
                    bool? taskResult = await FTApiService.Instance.ObjectRemoveChild(this.ObjectId, child.InternalId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
                    if (taskResult == true)
                        UserDialogs.Instance.Alert("Die Verknüpfung wurde gelöst");
                    else
                        UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");

                    await (Xamarin.Forms.Application.Current as App).HideLoading();

                    // Reloads after success and failure alike so the child list matches the
                    // server.
                    await ReloadData();
                }
            }
        }

        private async Task NewChild()
        {
            // A null scan result ends the handler without loading or reloading.
            string scanResult = await ScanDialog.AskWorldIdAsync();

            if (scanResult != null)
            {
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

                var worldObject = await FTApiService.Instance.ObjectInfoByWorldId(scanResult);
                // Linking an object to itself is refused before any call to the service.
                if (worldObject != null && worldObject.InternalId != this.WorldObject.InternalId)
                {
                    var taskResult = await FTApiService.Instance.ObjectAddChild(this.WorldObject.InternalId, worldObject.InternalId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude);
                    if (taskResult != true)
                    { 
                        // If the service recorded an error, its German description is shown with
                        // the generic text as title; otherwise only the generic text is shown.
                        if (FTApiService.Instance.LastError != null)
                        {
                            UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Beim Abruf der Daten ist ein Fehler aufgetreten");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                        }
                    }
                }
                else
                {
                    // This branch covers both a failed lookup and a self-link, and a recorded
                    // service error takes precedence over the self-link message.
                    if (FTApiService.Instance.LastError != null)
                    {
                        UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Beim Abruf der Daten ist ein Fehler aufgetreten");
                    }
                    else
                    {
                        // Reached when no service error is set; a lookup that returned null
                        // gets the generic message.
                        if (worldObject?.InternalId == this.WorldObject.InternalId)
                        {
                            UserDialogs.Instance.Alert("Objekte können nicht mit sich selbst verknüpft werden");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                        }
                    }
                }

                await (Xamarin.Forms.Application.Current as App).HideLoading();

                // Every scanned id, whatever its outcome, ends with a reload of the lists.
                await ReloadData();
            }
        }
    }
}
