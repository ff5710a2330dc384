/*
 * Tests the tire screens: tread depth set through the wheel picker, a tire linked to a car and a
 * storage by world id or NFC tag, NFC tags per wheel, detail parameters, and a new tire set
 * created from the main menu. Setup builds the three object types, a group for each and one object
 * of each on the server, then refreshes TireService so that it knows the tire type and its
 * parameters. The helpers Call, Exec, Settle and ObjectScreen come in through the static usings.
 * Commands run with Exec, dialogs are answered with Answer, Tap or a presented NFC tag, and Settle
 * receives the same command afterwards. Results are checked on the view models and on the server.
 */
using System.Linq;
using System.Windows.Input;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.WorldObjectSpecialViewModels;
using Plugin.NFC;
using Vapolia.WheelPickerForms;
using Xamarin.Forms;
using Xunit;
using static FastTrack_Mobile.Tests.ObjectGroupTests;
using static FastTrack_Mobile.Tests.ObjectTests;
using static FastTrack_Mobile.Tests.ObjectTypeTests;

namespace FastTrack_Mobile.Tests
{
    public class TireTests
    {
        /// <summary>Runs the command and answers the dialog it opens with the button.</summary>
        private static void Pick(AppSession s, ICommand command, string button)
        {
            // Exec opens the dialog, the tap answers it, and only then is Settle called with the
            // same command. Every dialog-driven command in these tests follows this order.
            Exec(s, command);
            s.Tap(button);
            Settle(s, command);
        }

        private class World
        {
            /// <summary>
            /// The server objects made by Setup, kept for their InternalId and their names.
            /// </summary>
            public FTApiWorldObject Tire, Car, Storage;
        }

        /// <summary>
        /// The tire, car and storage types (the tire type gets its parameters from TireService), a
        /// group of each, and a tire, a car (world id CAR-1) and a storage (ST-1).
        /// </summary>
        private static World Setup(AppSession s)
        {
            var api = FTApiService.Instance;
            // Each object gets its own type and a group named after the type plus " Halle".
            // ObjectTypeNew gets true for the car and the storage and false for the tire.
            FTApiWorldObject NewObject(string type, bool parent, string name, string worldId)
            {
                long typeId = Call(s, () => api.ObjectTypeNew(type, parent)).TypeId;
                long groupId = Call(s, () => api.ObjectGroupNew($"{type} Halle", typeId)).GroupId;
                return Call(s, () => api.ObjectNew(name, typeId, groupId, worldId, null, null, null, null));
            }
            var world = new World
            {
                Tire = NewObject(TireService.TIRE_OBJECT_NAME, false, "Satz 1", null),
                Car = NewObject(TireService.CAR_OBJECT_NAME, true, "WOB 123", "CAR-1"),
                Storage = NewObject(TireService.TIRE_STORAGE_OBJECT_NAME, true, "Lager Nord", "ST-1"),
            };
            // RefreshAsync runs after the types exist, so that TireService finds the tire type and
            // its parameters. The lambda returns true only because Call needs a result.
            Call(s, async () => { await TireService.Instance.RefreshAsync(); return true; });
            return world;
        }

        /// <summary>Answers the action alert of a world id with a typed id or an NFC tag.</summary>
        private static void ReadWorldId(AppSession s, ICommand command, string worldId, bool nfc = false)
        {
            // A typed id has to be queued before the command prompts for it. An NFC tag is
            // presented only after the NFC option is tapped, and PresentTag must report success.
            if (!nfc)
                s.Answer(worldId);
            Exec(s, command);
            s.Tap(nfc ? "NFC-Tag Scannen" : "Manuelle Eingabe");
            if (nfc)
                Assert.True(CrossNFC.Current.PresentTag(worldId));
            Settle(s, command);
        }

        /// <summary>The tire's value of the parameter as the server has it.</summary>
        private static string ServerValue(AppSession s, FTApiWorldObject tire, string parameter)
        {
            // Looks up the parameter id through TireService. Returns null when the server holds no
            // value for that parameter.
            long id = TireService.Instance.TireParameter(parameter).ParameterId;
            return Call(s, () => FTApiService.Instance.ObjectInfo(tire.InternalId)).ParameterValues.SingleOrDefault(x => x.ParameterId == id)?.Value;
        }

        /// <summary>
        /// The view model of the part (tire or car) that the object screen on top shows above its
        /// list, once the screen has loaded.
        /// </summary>
        private static T PartOnScreen<T>(AppSession s) where T : class
        {
            ObjectScreen(s);
            // Finds the one ListView whose header's binding context has type T. Single throws when
            // there is none, or more than one.
            return Phone.Descendants(s.Top).OfType<ListView>().Select(x => (x.Header as BindableObject)?.BindingContext).OfType<T>().Single();
        }

        [Fact]
        public void TreadDepthIsSetThroughTheWheelPicker()
        {
            using var s = AppSession.Start();
            var world = Setup(s);
            // The HR depth is set on the server beforehand, so the picker below must start from
            // it. VL has no value and shows "-".
            Call(s, () => FTApiService.Instance.ObjectSetParameterValue(world.Tire.InternalId, TireService.Instance.TireParameter(TireService.PARAMETER_TREAD_HR).ParameterId, "6.3"));
            NavigationService.Instance.Object(world.Tire.InternalId);
            var tire = PartOnScreen<TireViewModel>(s);
            Assert.Equal("-", tire.TreadVl);

            // Unlicensed, the picker shows its notice; the dialog answers its initial selection.
            Exec(s, tire.TreadVlCommand);
            var dialog = Assert.IsType<WheelPickerDialog>(s.Page.ModalView);
            Assert.Contains(Phone.Descendants(dialog).OfType<Label>(), x => x.Text == WheelPicker.UnlicensedNotice);
            s.Tap("Auswählen");
            Settle(s, tire.TreadVlCommand);
            // Choosing without turning the wheels stores 0.0, both on the view model and on the
            // server.
            Assert.Equal("0.0", tire.TreadVl);
            Assert.Equal("0.0", ServerValue(s, world.Tire, TireService.PARAMETER_TREAD_VL));

            // The picker starts at the current depth and answers it.
            Exec(s, tire.TreadHrCommand);
            dialog = Assert.IsType<WheelPickerDialog>(s.Page.ModalView);
            // The stored 6.3 appears as the two wheel selections "6" and "3".
            Assert.Equal(new[] { "6", "3" }, dialog.SelectedItems);
            s.Tap("Auswählen");
            Settle(s, tire.TreadHrCommand);
            Assert.Equal("6.3", tire.TreadHr);

            // Cancelling leaves the server's value at 0.0.
            Pick(s, tire.TreadVlCommand, "Abbrechen");
            Assert.Equal("0.0", ServerValue(s, world.Tire, TireService.PARAMETER_TREAD_VL));
        }

        [Fact]
        public void TireIsLinkedToCarAndStorageAndUnlinked()
        {
            using var s = AppSession.Start();
            var world = Setup(s);
            NavigationService.Instance.Object(world.Tire.InternalId);
            var tire = PartOnScreen<TireViewModel>(s);
            Assert.True(tire.TireStorageEnabled);

            ReadWorldId(s, tire.ChangeCarCommand, "CAR-1");
            Assert.Equal("WOB 123", tire.ParentCarName);
            // A car is no storage.
            ReadWorldId(s, tire.ChangeStorageCommand, "CAR-1");
            // The car is refused as a storage with an alert and no storage is linked. The NFC read
            // of ST-1 then succeeds.
            Assert.True(s.Printed("ALERT Falscher Objekttyp: WOB 123 ist kein Objekt vom Typ Reifenlager"));
            Assert.Null(tire.ParentStorageName);
            ReadWorldId(s, tire.ChangeStorageCommand, "ST-1", nfc: true);
            Assert.Equal("Lager Nord", tire.ParentStorageName);

            // The tire's car link opens the car's screen, which lists its tires.
            tire.OpenCarCommand.Execute(null);
            var car = PartOnScreen<CarViewModel>(s);
            // Waits until the car has loaded and the app is idle before its tire list is read.
            s.Run(() => !car.IsLoading && s.Idle);
            var entry = Assert.Single(car.Tires);
            Assert.Equal("Satz 1", entry.Name);
            // The tire counts as in storage because it was linked to the storage above.
            Assert.True(entry.InStorage);
            // Back on the tire's screen, its part is made anew for the reloaded tire.
            s.App.GoBack();
            // The earlier TireViewModel is not reused; the part is fetched again from the reloaded
            // screen.
            tire = PartOnScreen<TireViewModel>(s);

            // Removing the car is confirmed. A cancelled storage removal keeps the link and a
            // confirmed one drops it, after which the server lists no parents for the tire.
            Pick(s, tire.RemoveCarCommand, "entfernen");
            Assert.Null(tire.ParentCarName);
            Pick(s, tire.RemoveStorageCommand, "Abbrechen");
            Assert.Equal("Lager Nord", tire.ParentStorageName);
            Pick(s, tire.RemoveStorageCommand, "auslagern");
            Assert.Null(tire.ParentStorageName);
            Assert.Empty(Call(s, () => FTApiService.Instance.ObjectInfo(world.Tire.InternalId)).Parents);
        }

        [Fact]
        public void NfcTagPerWheelIsReplacedAndATagOfAnotherObjectRefused()
        {
            using var s = AppSession.Start();
            var world = Setup(s);
            NavigationService.Instance.TireObjectNFC(world.Tire);
            s.PumpALittle();
            var nfc = s.Model<TireNFCViewModel>();
            // Starts the command, presents the tag serial while the read waits for it, then
            // settles the command.
            void Tag(ICommand command, string serial)
            {
                Exec(s, command);
                Assert.True(CrossNFC.Current.PresentTag(serial));
                Settle(s, command);
            }

            Tag(nfc.NfcVlCommand, "TAG-1");
            // A second tag for the same wheel replaces the first. TAG-2 is stored with
            // PARAMETER_NFC_VL as its description, and TAG-1 no longer finds an object.
            Tag(nfc.NfcVlCommand, "TAG-2");
            Assert.Equal("TAG-2", nfc.NfcVl);
            var stored = Call(s, () => FTApiService.Instance.ObjectInfoByWorldId("TAG-2"));
            Assert.Equal(TireService.PARAMETER_NFC_VL, stored.WorldIds.Single().Description);
            Assert.Null(Call(s, () => FTApiService.Instance.ObjectInfoByWorldId("TAG-1")));

            // CAR-1 already belongs to the car, so the tag is refused with an alert naming the
            // car, and NfcHr stays null.
            Tag(nfc.NfcHrCommand, "CAR-1");
            Assert.True(s.Printed("ALERT : Dieser NFC-Tag ist bereits verknüpft mit WOB 123"));
            Assert.Null(nfc.NfcHr);
        }

        [Fact]
        public void DetailsSetListTextAndNumberValues()
        {
            using var s = AppSession.Start();
            var world = Setup(s);
            var api = FTApiService.Instance;
            var type = TireService.Instance.TireObjectType;
            var manufacturer = TireService.Instance.TireParameter(TireService.PARAMETER_MANUFACTURER);
            // The manufacturer data has one top-level entry and a subcategory Winter with an entry
            // of its own.
            var data = new FTApiDataCategory(null, new[] { "Michelin" });
            data.SubCategories.Add(new FTApiDataCategory("Winter", new[] { "Nokian" }));
            Call(s, () => api.ObjectTypeParameterUpdateData(type.TypeId, manufacturer.ParameterId, data));
            // A number parameter is added, so the details list three parameters.
            Call(s, () => api.ObjectTypeParameterNew(type.TypeId, "Luftdruck", FTApiObjectTypeParameter.ParameterType.Number));

            NavigationService.Instance.TireObjectDetails(world.Tire);
            s.PumpALittle();
            var details = s.Model<TireDetailsViewModel>();
            ICommand Select(string name) => details.Parameters.Single(x => x.Name == name).SelectCommand;
            string Shown(string name) => details.Parameters.Single(x => x.Name == name).Value;
            // The tread depths belong to the tire screen.
            Assert.Equal(new[] { "Hersteller", "Größe", "Luftdruck" }, details.Parameters.Select(x => x.Name));

            var command = Select("Hersteller");
            Exec(s, command);
            var dialog = Assert.IsType<ObjectTypeParameterDataItemSelectDialog>(s.Page.ModalView);
            // The subcategory and then its entry are selected in two calls. The shown and stored
            // value is their path joined with " / ".
            dialog.ItemSelectedCommand.Execute(dialog.Items.Single(x => x.Title == "Winter"));
            dialog.ItemSelectedCommand.Execute(dialog.Items.Single(x => x.Title == "Nokian"));
            Settle(s, command);
            Assert.Equal("Winter / Nokian", Shown("Hersteller"));
            Assert.Equal("Winter / Nokian", ServerValue(s, world.Tire, TireService.PARAMETER_MANUFACTURER));

            // Each input is queued right before its command. "2,4" is stored as 2.4. The later
            // input that is no number is refused with an alert, and 2.4 stays shown.
            foreach (var (name, input) in new[] { ("Größe", "205/55 R16"), ("Luftdruck", "2,4"), ("Luftdruck", "viel") })
            {
                s.Answer(input);
                Exec(s, Select(name));
            }
            Assert.Equal("205/55 R16", Shown("Größe"));
            Assert.True(s.Printed("ALERT Luftdruck: viel ist keine Zahl"));
            Assert.Equal("2.4", Shown("Luftdruck"));
        }

        [Fact]
        public void NewTireIsCreatedFromTheMainMenuAndOpened()
        {
            using var s = AppSession.Start();
            Setup(s);
            // A resumed session learns the tire type after the menu is shown; the menu follows.
            TireService.Instance.TireObjectType = null;
            s.Restart();
            var menu = s.Model<MainMenuViewModel>();
            // The session loads with pauses in which the app is idle: wait for the rebuilt menu.
            s.Run(() => menu.Items.Any(x => x.Title == "Neuer Reifensatz") && s.Idle);
            // Exec runs the menu item with its own item as the parameter, which opens the new-tire
            // form.
            Exec(s, menu.ItemSelectedCommand, menu.Items.Single(x => x.Title == "Neuer Reifensatz"));
            var form = Assert.IsType<TireNewViewModel>(s.Model<TireNewViewModel>());

            // "!cancel" cancels the name prompt, and with the group also cancelled the form cannot
            // create. A name together with the tire type's group, which Setup named "Reifensatz
            // Halle", enables it.
            s.Answer("!cancel");
            Exec(s, form.NameCommand);
            Pick(s, form.GroupCommand, "Abbrechen");
            Assert.False(form.CanCreate);
            s.Answer("Sommer 2025");
            Exec(s, form.NameCommand);
            Pick(s, form.GroupCommand, "Reifensatz Halle");
            Assert.True(form.CanCreate);

            // The car's world id is taken: the server refuses and the form stays.
            ReadWorldId(s, form.WorldIdCommand, "CAR-1");
            // The server refuses the taken world id with an alert and the form stays on top, so
            // another id can be read into it.
            Exec(s, form.CreateCommand);
            Assert.True(s.Printed("ALERT Es ist ein Fehler aufgetreten: Der Eintrag existiert bereits oder wird noch verwendet"));
            Assert.IsType<TireNewView>(s.Top);

            ReadWorldId(s, form.WorldIdCommand, "QR-7");
            Exec(s, form.CreateCommand);
            // After creation the new object's screen opens, and going back from it leads to the
            // main menu, not to the form.
            Assert.IsType<WorldObjectView>(s.Top);
            var created = Call(s, () => FTApiService.Instance.ObjectInfoByWorldId("QR-7"));
            Assert.Equal("Sommer 2025", created.Name);
            // The object was created with the tire type that TireService holds.
            Assert.Equal(TireService.Instance.TireObjectType.TypeId, created.Type.TypeId);
            s.App.GoBack();
            s.PumpALittle();
            Assert.IsType<MainMenuView>(s.Top);
        }
    }
}
