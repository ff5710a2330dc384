/*
 * Tests the object type screens: creating types through a name prompt, the tire type that a type
 * named Reifensatz becomes for TireService, names that create nothing, and editing a list
 * parameter's data, including saving and the question about unsaved changes. Exec runs a command
 * and Settle waits until it is done or a modal view awaits a choice. NewType builds on both, and
 * the other tests use Settle alone after a tap.
 */
using System.Linq;
using System.Windows.Input;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class ObjectTypeTests
    {
        /// <summary>Runs a command of the app until it is done or waits for a choice.</summary>
        internal static void Exec(AppSession s, ICommand command, object parameter = null)
        {
            // Settle is also called on its own where a tap, not Execute, continued the command.
            command.Execute(parameter);
            Settle(s, command, parameter);
        }

        /// <summary>
        /// A true CanExecute with the app idle counts as finished. An open modal view also ends the
        /// wait, because the command is then waiting on a choice the test must make.
        /// </summary>
        internal static void Settle(AppSession s, ICommand command, object parameter = null) =>
            s.Run(() => (command.CanExecute(parameter) || s.Page.HasModalView) && s.Idle);

        /// <summary>Opens the object types and creates one through the screen's prompt.</summary>
        private static ObjectTypesViewModel NewType(AppSession s, string name)
        {
            // Navigates only when the types screen is not already on top, so repeated calls keep
            // using the same screen and view model.
            if (!(s.Top is ObjectTypesView))
            {
                NavigationService.Instance.ObjectTypes();
                s.PumpALittle();
            }
            var types = s.Model<ObjectTypesViewModel>();
            // The answer is given first, for the prompt that NewObjectTypeCommand opens.
            s.Answer(name);
            Exec(s, types.NewObjectTypeCommand);
            return types;
        }

        [Fact]
        public void CreateTireTypeWithItsParametersAndDeleteIt()
        {
            using var s = AppSession.Start();
            var types = NewType(s, "Reifensatz");
            Assert.True(s.Printed("ALERT Reifensatz: Der Objekttyp wurde erfolgreich angelegt"));
            Assert.Equal(new[] { "Reifensatz" }, s.Rows(types));
            // Naming a type Reifensatz makes TireService treat it as the tire type, with six
            // parameters of which the manufacturer one is a list.
            var tire = TireService.Instance.TireObjectType;
            Assert.Equal("Reifensatz", tire.Name);
            Assert.Equal(6, tire.Parameters.Length);
            Assert.Equal(FTApiObjectTypeParameter.ParameterType.List, tire.Parameters.Single(p => p.Name == TireService.PARAMETER_MANUFACTURER).Type);

            // Deletion goes through the item's options. Settle after the tap waits for the delete
            // to finish, after which the app shows the main menu.
            Exec(s, types.ItemOptionsCommand, types.Items[0]);
            s.Tap("Objekttyp löschen");
            Settle(s, types.ItemOptionsCommand, types.Items[0]);
            Assert.True(s.Printed("ALERT : Der Objekttyp wurde gelöscht"));
            Assert.IsType<MainMenuView>(s.Top);
            // Reopening the screen loads the list anew, and it is now empty.
            NavigationService.Instance.ObjectTypes();
            s.PumpALittle();
            Assert.Empty(s.Model<ObjectTypesViewModel>().Items);
        }

        [Fact]
        public void BlankCancelledAndDuplicateNamesCreateNothing()
        {
            using var s = AppSession.Start();
            var types = NewType(s, "Fahrzeug");
            // A blank name, a cancelled prompt and an exact duplicate all leave the list
            // unchanged.
            NewType(s, "  ");
            NewType(s, "!cancel");
            NewType(s, "Fahrzeug");
            // Another case passes the screen's check; the server refuses it.
            NewType(s, "fahrzeug");
            Assert.Equal(new[] { "Fahrzeug" }, s.Rows(types));
            // No type is named Reifensatz, so there is no tire type.
            Assert.Null(TireService.Instance.TireObjectType);
        }

        [Fact]
        public void ListParameterDataIsSavedAndUnsavedChangesAreAskedFor()
        {
            using var s = AppSession.Start();
            var types = NewType(s, "Reifensatz");

            // Opens the manufacturer parameter's data, entering the type's screen first when the
            // test is elsewhere.
            ObjectTypeParameterDataViewModel OpenManufacturer()
            {
                if (!(s.Top is ObjectTypeView))
                {
                    Exec(s, types.ItemSelectedCommand, types.Items[0]);
                }
                s.Model<ObjectTypeViewModel>().Parameters.Single(p => p.Name == "Hersteller").SelectCommand.Execute(null);
                s.PumpALittle();
                return s.Model<ObjectTypeParameterDataViewModel>();
            }
            void Back()
            {
                s.App.GoBack();
                s.PumpALittle();
            }
            // group picks the category command instead of the entry command.
            void Add(ObjectTypeParameterDataViewModel vm, string name, bool group = false)
            {
                s.Answer(name);
                Exec(s, group ? vm.AddCategoryCommand : vm.AddEntryCommand);
            }

            var data = OpenManufacturer();
            Add(data, "Michelin");
            Add(data, "Winter", group: true);
            // Items[1] is the category, after the entry added first; its page is titled with
            // parameter and category on two lines.
            Exec(s, data.ItemSelectedCommand, data.Items[1]);
            Assert.Equal("Hersteller\nWinter", s.Top.Title);
            Add(s.Model<ObjectTypeParameterDataViewModel>(), "Nokian");
            Back();
            // Leaving the category returns to the same data view model, which still holds the
            // category's new entry unsaved.
            Assert.Same(data, s.Model<ObjectTypeParameterDataViewModel>());
            // MainActionCommand saves, so leaving afterwards asks nothing.
            Exec(s, data.MainActionCommand);
            Back();
            Assert.IsType<ObjectTypeView>(s.Top);

            // The saved tree comes back from the server.
            data = OpenManufacturer();
            Assert.Equal(new[] { "Michelin", "Winter" }, s.Rows(data));
            // The category's values come back too.
            Assert.Equal(new[] { "Nokian" }, ((FTApiDataCategory)data.Items[1].Value).Values);

            Add(data, "Pirelli");
            Back();
            // An unsaved addition makes leaving ask first.
            Assert.True(s.Page.HasModalView);
            s.Tap("Änderungen verwerfen");
            Assert.IsType<ObjectTypeView>(s.Top);
            data = OpenManufacturer();
            Assert.Equal(new[] { "Michelin", "Winter" }, s.Rows(data));

            Add(data, "Pirelli");
            Back();
            s.Tap("Änderungen speichern");
            Assert.IsType<ObjectTypeView>(s.Top);
            // Saved on leaving. The rows come back ordered by name, so the new entry sits between
            // the first entry and the category.
            Assert.Equal(new[] { "Michelin", "Pirelli", "Winter" }, s.Rows(OpenManufacturer()));
        }
    }
}
