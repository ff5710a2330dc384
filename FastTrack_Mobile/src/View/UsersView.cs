/*
 * Sets up a user list page bound to a new UsersViewModel, with a "Neuer Benutzer" option running
 * the view model's new-user command and a left "home" accessory handled by
 * NavigationService.Instance.Main.
 */
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel;
using CalneZa.View;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View
{
    public class UsersView : TextCellListView
    {
        public UsersView()
        {
            Title = "Benutzer";

            // This must precede the option below, which reads its command from BindingContext;
            // without it the cast yields null and the option gets no command.
            BindingContext = new UsersViewModel();

            base.Options.Add(new DSOptionItem
            {
                Title = "Neuer Benutzer",
                Command = (BindingContext as UsersViewModel)?.NewUserCommand
            });

            LeftAccessoryItem = new DSOptionItem
            {
                Image = Xamarin.Forms.ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
