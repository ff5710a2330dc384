/*
 * Shows one world object as a page. The constructor builds the view model from optional id and
 * world data, binds it, and fills the option menu with links and records, plus world IDs for admin
 * users. When the view model reports a changed WorldObject, or all properties, the handler
 * compares its type id with the types in TireService. It picks a matching header view and shows
 * the two tire-only menu items only for tires.
 */
using System;
using Xamarin.Forms;
using CalneZa.View;

using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.WorldObjectSpecialViews;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.Model.ApiResult;
using System.ComponentModel;


namespace FastTrack_Mobile.View
{
    public partial class WorldObjectView : DSNavigationView
    {
        /// <summary>
        /// Created once in the constructor and then added to or removed from Options by
        /// Vm_PropertyChanged, so the same instance must be kept for Remove to find it.
        /// </summary>
        private DSOptionItem TireNFCItem { get; set; }
        private DSOptionItem TireDetailsItem { get; set; }

        public WorldObjectView(long? objectId = null, string worldId = null, string worldIdDescription = null, FTApiWorldObject parentObject = null)
        {
            InitializeComponent();

            WorldObjectViewModel VM = new WorldObjectViewModel(objectId, worldId, worldIdDescription, parentObject);
            // Subscribed before BindingContext is set, so any change raised later reaches the
            // handler.
            VM.PropertyChanged += Vm_PropertyChanged;
            BindingContext = VM;

            Options.Add(new DSOptionItem() { Title = "Verknüpfungen", Command = VM.ChildrenCommand });
            Options.Add(new DSOptionItem() { Title = "Datensätze", Command = VM.RecordListCommand });

            if ((App.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem() { Title = "Welt IDs", Command = VM.WorldIdsCommand });
            }

            // The Selected action checks the object type again itself, so it does nothing if the
            // bound object is no longer a tire.
            TireNFCItem = new DSOptionItem() { Title = "Reifen NFCs", Selected = () => { if (BindingContext is WorldObjectViewModel VM && VM.WorldObject?.Type?.TypeId == TireService.Instance.TireObjectType?.TypeId) NavigationService.Instance.TireObjectNFC(VM.WorldObject); } };
            TireDetailsItem = new DSOptionItem() { Title = "Reifenoptionen", Selected = () => { if (BindingContext is WorldObjectViewModel VM && VM.WorldObject?.Type?.TypeId == TireService.Instance.TireObjectType?.TypeId) NavigationService.Instance.TireObjectDetails(VM.WorldObject); } };


            LeftAccessoryItem = new DSOptionItem() { Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is WorldObjectViewModel VM)
            {
                // A null property name means every property changed, so it is handled like a
                // WorldObject change.
                if (e.PropertyName == nameof(VM.WorldObject) || e.PropertyName == null)
                {
                    // Without a type, the header and the tire items stay as they were.
                    if (VM.WorldObject?.Type == null) return;
                    // Removing first keeps the tire items from being added twice when WorldObject
                    // changes repeatedly.
                    Options.Remove(TireNFCItem);
                    Options.Remove(TireDetailsItem);
                    if (VM.WorldObject.Type.TypeId == TireService.Instance.TireObjectType?.TypeId)
                    {
                        ListView.Header = new TireView(VM.WorldObject);
                        Options.Add(TireNFCItem);
                        Options.Add(TireDetailsItem);
                    }
                    else if (VM.WorldObject.Type.TypeId == TireService.Instance.CarObjectType?.TypeId)
                    {
                        ListView.Header = new CarView(VM.WorldObject);
                    }
                    else if (VM.WorldObject.Type.TypeId == TireService.Instance.TireStorageObjectType?.TypeId)
                    {
                        ListView.Header = new TireStorageView(VM.WorldObject);
                    }
                    else
                    {
                        // Any other type gets no header view.
                        ListView.Header = null;
                    }
                }
            }
        }
    }
}
