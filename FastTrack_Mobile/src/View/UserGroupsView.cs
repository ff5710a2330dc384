/*
 * Lists user groups and, for admin users only, adds an option that runs the view model's command
 * for creating a new group.
 */
using System;
using CalneZa.View;
using Xamarin.Forms;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.Model.ApiResult;

namespace FastTrack_Mobile.View
{
    public class UserGroupsView : TextCellListView
    {
        public UserGroupsView()
        {
            Title = "Nutzergruppen";
            BindingContext = new UserGroupsViewModel();

            // With no current user the ?. makes Type null and the test false, so no option is
            // shown; the check runs once, at construction.
            if ((Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN)
            {
                Options.Add(new DSOptionItem
                {
                    Title = "Neue Nutzergruppe",
                    Command = (BindingContext as UserGroupsViewModel)?.NewUserGroupCommand
                });
            }

            LeftAccessoryItem = new DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
