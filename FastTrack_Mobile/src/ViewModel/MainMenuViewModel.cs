/*
 * Builds the main menu as a list of titled entries, each paired with the action that opens it. The
 * list is rebuilt on every reload, so the admin entries and the tire entry follow the current user
 * and TireService at that moment. Selecting a row runs the entry's action. The three object
 * entries get an object ID by scan, by NFC or by typing it, and open the object only when one came
 * back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The entries of the main menu; areas only admins manage are left out for other users.
    /// </summary>
    public class MainMenuViewModel : ListViewModel
    {
        /// <summary>
        /// Pairs a menu title with the asynchronous action that a tap runs.
        /// </summary>
        private class MenuEntry
        {
            public string Title { get; set; }
            public Func<Task> Open { get; set; }
        }

        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            var app = Application.Current as App;
            // Without a logged-in user the comparison is false, so the admin entries are left out.
            bool admin = app.CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN;
            var navigation = NavigationService.Instance;

            var entries = new List<MenuEntry>
            {
                new MenuEntry { Title = "Objekt scannen", Open = ScanObject },
                new MenuEntry { Title = "Objekt per NFC öffnen", Open = NfcObject },
                new MenuEntry { Title = "Objekt-ID eingeben", Open = TypedObject },
                new MenuEntry { Title = "Aufgabe erfassen", Open = Run(() => navigation.RecordTaskSelection()) },
                new MenuEntry { Title = "Aufgaben", Open = Run(navigation.Tasks) },
                new MenuEntry { Title = "Activities", Open = Run(navigation.Activities) },
                new MenuEntry { Title = "Locations", Open = Run(navigation.Locations) },
                new MenuEntry { Title = "Objektgruppen", Open = Run(navigation.ObjectGroups) },
            };
            if (admin)
            {
                entries.Add(new MenuEntry { Title = "Objekttypen", Open = Run(navigation.ObjectTypes) });
                entries.Add(new MenuEntry { Title = "Benutzer", Open = Run(navigation.Users) });
                entries.Add(new MenuEntry { Title = "Nutzergruppen", Open = Run(navigation.UserGroups) });
            }
            // The tire entry appears only while TireService has a tire object type.
            if (TireService.Instance.TireObjectType != null)
            {
                entries.Add(new MenuEntry { Title = "Neuer Reifensatz", Open = Run(navigation.TireNew) });
            }
            // Logout is added last, so it always ends the list.
            entries.Add(new MenuEntry { Title = "Abmelden", Open = Run(app.Logout) });

            var items = new List<TextItemViewModel>();
            foreach (var entry in entries)
            {
                // The MenuEntry is the row's value; the title is read back from it.
                items.Add(new TextItemViewModel(entry) { TitleFunc = (val) => (val as MenuEntry)?.Title });
            }
            return items;
        }

        /// <summary>
        /// Turns a synchronous navigation call into a Func&lt;Task&gt; that runs the action and
        /// returns a task that has already completed.
        /// </summary>
        private static Func<Task> Run(Action action) => () =>
        {
            action();
            return Task.CompletedTask;
        };

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);
            // Rows only ever hold MenuEntry values, because OnReload creates nothing else.
            await (item.Value as MenuEntry).Open();
        }

        private async Task ScanObject()
        {
            // A null ID (no code, or one ParseCode could not read) leaves the menu as it is.
            var worldId = ScanDialog.ParseCode(await ScanDialog.ShowAsync());
            if (worldId != null)
                NavigationService.Instance.Object(worldId: worldId);
        }

        private async Task NfcObject()
        {
            var worldId = await NFCDialog.ShowAsync();
            if (worldId != null)
                NavigationService.Instance.Object(worldId: worldId);
        }

        private async Task TypedObject()
        {
            // Cancelling the prompt gives null and opens nothing.
            var worldId = await UsersViewModel.Ask("Objekt-ID eingeben", "OK");
            if (worldId != null)
                NavigationService.Instance.Object(worldId: worldId);
        }
    }
}
