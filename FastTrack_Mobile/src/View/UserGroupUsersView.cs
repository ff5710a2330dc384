/*
 * Shows the users of one user group as a text-cell list. Its options to add an existing user or
 * create a new one hand off to commands on the view model.
 */
using CalneZa.View;
using Xamarin.Forms.Xaml;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.Model.ApiResult;
using Xamarin.Forms;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.View
{
    public class UserGroupUsersView : TextCellListView
    {
        public UserGroupUsersView(FTApiUserGroup userGroup)
        {
            Title = userGroup.Name;
            BindingContext = new UserGroupUsersViewModel(userGroup);

            Options.Add(new DSOptionItem
            {
                Title = "Bestehenden Benutzer hinzufügen",
                Command = (BindingContext as UserGroupUsersViewModel)?.AddUserCommand
            });
            Options.Add(new DSOptionItem
            {
                Title = "Neuen Benutzer anlegen",
                Command = (BindingContext as UserGroupUsersViewModel)?.NewUserCommand
            });

            LeftAccessoryItem = new DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
