/*
 * Loads an object, either by its internal id or by a world id, each time the screen appears, and
 * then exposes the object, its parent, its media records and its link-formatted descriptions to
 * the view. When the object was opened by world id and the server answers 404, the user is led
 * through creating it by choosing a type, then a group of that type, then a name, and loading
 * carries on with the new object. The commands act only on the loaded object. Changing the group
 * saves it on the server and then reloads the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The object screen: an object opened by its id or by a world id. An unknown world id offers
    /// to create the object under that id; cancelling that, or a failed load, leaves the screen.
    /// </summary>
    public class WorldObjectViewModel : DSNavigationViewModel
    {
        private static readonly Regex LinkRegex = new Regex(@"https?://\S+");

        /// <summary>
        /// Null means the screen was opened by world id. ReloadData sets it after the first
        /// successful load, so later reloads fetch by internal id and never offer creation again.
        /// </summary>
        private long? ObjectId { get; set; }
        private string WorldId { get; set; }
        private string WorldIdDescription { get; set; }
        /// <summary>
        /// Used as the displayed parent and also as the parent id when a new object is created.
        /// </summary>
        private FTApiWorldObject ParentObject { get; set; }

        public FTApiWorldObject WorldObject { get; private set; }

        /// <summary>
        /// The given parent, else the object's first parent, loaded for its description.
        /// </summary>
        private FTApiWorldObject Parent { get; set; }

        public string Name => WorldObject?.Name;
        public string ParsedDescription => WorldObject?.Description;
        public FormattedString ParsedFormattedDescription => FormatLinks(WorldObject?.Description);
        public bool DescriptionLinksAvailable => FirstLink(WorldObject?.Description) != null;

        public string ParentName => Parent?.Name;
        public string ParsedParentDescription => Parent?.Description;
        public FormattedString ParsedFormattedParentDescription => FormatLinks(Parent?.Description);
        public bool ParentDescriptionLinksAvailable => FirstLink(Parent?.Description) != null;

        public string GroupName => WorldObject?.Group?.Name;
        /// <summary>
        /// False when there is no current user, because only an explicit true passes the
        /// comparison.
        /// </summary>
        public bool GroupAssignmentEnabled => (Application.Current as App).CurrentUser?.ObjectAssignmentEnabled == true;

        /// <summary>
        /// The world id tasks are recorded under: the one the object was opened with, else its first.
        /// </summary>
        private string RecordWorldId => WorldId ?? WorldObject?.WorldIds?.FirstOrDefault()?.WorldId;
        /// <summary>
        /// Recording tasks needs both a loaded object and some world id to record under.
        /// </summary>
        public bool CanCreateTaskRecords => WorldObject != null && RecordWorldId != null;

        public List<MediaRecordViewModel> MediaRecords { get; private set; } = new List<MediaRecordViewModel>();

        public ICommand DescriptionCommand { get; set; }
        public ICommand ParentDescriptionCommand { get; set; }
        public ICommand GroupCommand { get; set; }
        public ICommand TaskRecordsCommand { get; set; }
        public ICommand NewTaskRecordCommand { get; set; }
        public ICommand MediaRecordCommand { get; set; }
        public ICommand WorldIdsCommand { get; set; }
        public ICommand ChildrenCommand { get; set; }
        public ICommand RecordListCommand { get; set; }

        public WorldObjectViewModel(long? objectId, string worldId, string worldIdDescription, FTApiWorldObject parentObject)
        {
            ObjectId = objectId;
            WorldId = worldId;
            WorldIdDescription = worldIdDescription;
            ParentObject = parentObject;

            DescriptionCommand = new Command(() => OpenFirstLink(WorldObject?.Description));
            ParentDescriptionCommand = new Command(() => OpenFirstLink(Parent?.Description));
            GroupCommand = new DSAsyncCommand(ChangeGroup);
            TaskRecordsCommand = ObjectCommand(NavigationService.Instance.ObjectHistory);
            // A missing type or group is passed on as 0.
            NewTaskRecordCommand = ObjectCommand(o => NavigationService.Instance.RecordTaskSelection(RecordWorldId, o.Type?.TypeId ?? 0, o.Group?.GroupId ?? 0));
            MediaRecordCommand = new Command<MediaRecordViewModel>(x => x.Open());
            WorldIdsCommand = ObjectCommand(NavigationService.Instance.ObjectWorldIds);
            ChildrenCommand = ObjectCommand(NavigationService.Instance.ObjectChildren);
            RecordListCommand = ObjectCommand(NavigationService.Instance.ObjectTaskRecords);
        }

        /// <summary>
        /// A command that acts on the loaded object and does nothing before it is loaded.
        /// </summary>
        private ICommand ObjectCommand(Action<FTApiWorldObject> action) => new Command(() =>
        {
            if (WorldObject != null)
                action(WorldObject);
        });

        public override void OnAppear()
        {
            base.OnAppear();

            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private async Task ReloadData()
        {
            var app = Application.Current as App;
            await app.ShowLoading();

            // The pattern match picks the internal-id call whenever ObjectId has a value;
            // otherwise the object is looked up by WorldId.
            var worldObject = ObjectId is long id ? await FTApiService.Instance.ObjectInfo(id) : await FTApiService.Instance.ObjectInfoByWorldId(WorldId);
            // Creation is offered only when the lookup was by world id and the server answered
            // 404. Any other failure falls through to the error branch below.
            if (worldObject == null && ObjectId == null && FTApiService.Instance.LastError?.StatusCode == 404)
            {
                // The loading indicator is hidden before the creation dialogs so they are not
                // covered, and shown again once an object exists.
                await app.HideLoading();
                worldObject = await CreateObject();
                if (worldObject == null)
                {
                    // No alert here: either the user cancelled, or CreateObject has already shown
                    // the error.
                    NavigationService.Instance.Pop();
                    return;
                }
                await app.ShowLoading();
            }

            if (worldObject == null)
            {
                ShowError();
                await app.HideLoading();
                NavigationService.Instance.Pop();
                return;
            }

            // Remembering the internal id makes every later reload, such as the one after
            // ChangeGroup, use the id lookup.
            ObjectId = worldObject.InternalId;
            WorldObject = worldObject;
            var parentId = ParentObject?.InternalId ?? worldObject.Parents?.FirstOrDefault()?.InternalId;
            // If fetching the parent fails, Parent stays null and the parent's name and
            // description bindings show nothing.
            Parent = ParentObject ?? (parentId is long pid ? await FTApiService.Instance.ObjectInfo(pid) : null);
            MediaRecords = MediaRecordViewModel.From(worldObject.TaskRecords);

            await app.HideLoading();

            // A null property name tells bindings that every property changed, so all the computed
            // properties above are read again.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Asks whether to create an object for the unknown world id, then its type, group and
        /// name, and creates it; null when cancelled or the creation failed.
        /// </summary>
        private async Task<FTApiWorldObject> CreateObject()
        {
            var create = "Objekt anlegen";
            // Only the create answer continues; cancelling or any other answer ends with null.
            if (await DSAlertView.ShowActionAlertAsync($"Zur ID {WorldId} gibt es kein Objekt", "Abbrechen", null, create) != create)
                return null;

            var types = await Load(FTApiService.Instance.ObjectTypeList());
            var type = await Choose("Objekttyp auswählen", types, x => x.Name, "Bitte legen Sie zunächst einen Objekttyp an");
            if (type == null)
                return null;

            // Only groups of the chosen type are offered. A failed list load stays null, and
            // Choose then shows the error.
            var groups = (await Load(FTApiService.Instance.ObjectGroupList()))?.Where(x => x.Type?.TypeId == type.TypeId).ToList();
            var group = await Choose("Objektgruppe auswählen", groups, x => x.Name, "Bitte legen Sie zunächst eine Objektgruppe für diesen Typ an");
            if (group == null)
                return null;

            var name = await UsersViewModel.Ask("Namen eingeben", "Objekt anlegen");
            if (name == null)
                return null;

            // The new object is filed under the world id it was looked up with, with the current
            // location.
            var worldObject = await Load(FTApiService.Instance.ObjectNew(name, type.TypeId, group.GroupId, WorldId, WorldIdDescription, ParentObject?.InternalId,
                LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude));
            if (worldObject == null)
                ShowError();
            return worldObject;
        }

        /// <summary>
        /// Offers the other groups of the object's type and moves the object into the chosen one.
        /// </summary>
        private async Task ChangeGroup()
        {
            if (WorldObject == null)
                return;

            // The object's current group is left out, so an object whose type has a single group
            // gets the "no other group" message.
            var groups = (await Load(FTApiService.Instance.ObjectGroupList()))?
                .Where(x => x.Type?.TypeId == WorldObject.Type?.TypeId && x.GroupId != WorldObject.Group?.GroupId).ToList();
            var group = await Choose("Objektgruppe auswählen", groups, x => x.Name, "Es gibt keine andere Objektgruppe für diesen Typ");
            if (group == null)
                return;

            // A null result (a failed call) and false are both treated as failure. The reload
            // below runs either way, so the screen shows what the server holds.
            if (await Load(FTApiService.Instance.ObjectSetGroup(WorldObject.InternalId, group.GroupId, LocationService.Instance.CurrentLatitude, LocationService.Instance.CurrentLongitude)) != true)
                ShowError();

            // This reload goes by internal id, because ObjectId was set by the earlier load.
            await ReloadData();
        }

        /// <summary>
        /// Runs a server call behind the loading indicator.
        /// </summary>
        private static async Task<T> Load<T>(Task<T> call)
        {
            // The caller has already started the call when it passes the task in, so the indicator
            // covers only the wait for its result.
            await (Application.Current as App).ShowLoading();
            var result = await call;
            await (Application.Current as App).HideLoading();
            return result;
        }

        /// <summary>
        /// Lets the user pick one of the items by name; a failed load or an empty list is told
        /// with an alert. Null when there is nothing to pick or the choice was cancelled.
        /// </summary>
        private static async Task<T> Choose<T>(string title, List<T> items, Func<T, string> name, string emptyMessage) where T : class
        {
            // A null list means the load failed and shows the server error; an empty list shows
            // the caller's message. Both return null without asking.
            if (items == null)
                ShowError();
            else if (items.Count == 0)
                UserDialogs.Instance.Alert(emptyMessage);
            if (!(items?.Count > 0))
                return null;

            // The answer is matched back to an item by its display name. With duplicate names the
            // first match wins; an answer matching no name gives null.
            var choice = await DSAlertView.ShowActionAlertAsync(title, "Abbrechen", null, items.Select(name).ToArray());
            return items.FirstOrDefault(x => name(x) == choice);
        }

        /// <summary>
        /// Tells that a server call failed, with the server's reason when it answered.
        /// </summary>
        public static void ShowError()
        {
            if (FTApiService.Instance.LastError != null)
                UserDialogs.Instance.Alert(FTApiService.Instance.LastError.GetGermanStatusDescription(), "Beim Abruf der Daten ist ein Fehler aufgetreten");
            else
                UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
        }

        /// <summary>
        /// Only the first link in the text is returned; text without a link gives null.
        /// </summary>
        private static string FirstLink(string text) => text == null ? null : LinkRegex.Match(text) is Match m && m.Success ? m.Value : null;

        private static void OpenFirstLink(string text)
        {
            var link = FirstLink(text);
            // Text with no link makes the command do nothing.
            if (link != null)
                Device.OpenUri(new Uri(link));
        }

        /// <summary>
        /// The text with its links as blue, underlined spans.
        /// </summary>
        private static FormattedString FormatLinks(string text)
        {
            var formatted = new FormattedString();
            if (text == null)
                return formatted;
            int position = 0;
            foreach (Match link in LinkRegex.Matches(text))
            {
                // When a link starts the text or follows another link directly, there is no plain
                // gap, so no empty span is added.
                if (link.Index > position)
                    formatted.Spans.Add(new Span { Text = text.Substring(position, link.Index - position), TextColor = Color.Black });
                formatted.Spans.Add(new Span { Text = link.Value, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline });
                position = link.Index + link.Length;
            }
            // Adds the plain text after the last link, or the whole text when it has no link.
            if (position < text.Length)
                formatted.Spans.Add(new Span { Text = text.Substring(position), TextColor = Color.Black });
            return formatted;
        }
    }
}
