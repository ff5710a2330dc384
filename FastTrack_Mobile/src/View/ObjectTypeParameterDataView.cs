/*
 * Builds the list screen for one object type parameter from its view model. The title shows the
 * parameter name, with the display category name on a second line when it differs. Admin users
 * also get options to add an entry or a group.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class ObjectTypeParameterDataView : TextCellListView
    {
        public ObjectTypeParameterDataView(ObjectTypeParameterDataViewModel vm)
        {
            Title = vm.EditSession.Parameter.Name;
            // A null category name, or one equal to the parameter name, adds nothing, so the title
            // stays on one line.
            if (vm.DisplayCategory.Name != null && !vm.DisplayCategory.Name.Equals(vm.EditSession.Parameter.Name))
            {
                Title += "\n" + vm.DisplayCategory.Name;
            }
            BindingContext = vm;
            if ((Application.Current as App).CurrentUser?.Type == Model.ApiResult.FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem
                {
                    Title = "Eintrag hinzufügen",
                    Command = vm.AddEntryCommand
                });

                Options.Add(new DSOptionItem
                {
                    Title = "Gruppe hinzufügen",
                    Command = vm.AddCategoryCommand
                });
            }
            LeftAccessoryItem = new DSOptionItem() { Image = ImageSource.FromFile("home"), Selected = () => NavigationService.Instance.Main() };

        }
    }
}
