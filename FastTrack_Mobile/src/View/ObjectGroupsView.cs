/*
 * Builds the object-group list page by binding a new ObjectGroupsViewModel, offering a create
 * option to admin users only, and wiring a left home button to NavigationService.Instance.Main.
 */
using CalneZa.View;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using System;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class ObjectGroupsView : TextCellListView
    {
        public ObjectGroupsView()
        {
            Title = "Objektgruppen";
            BindingContext = new ObjectGroupsViewModel();

            // If there is no current user, the comparison is false and no create option is added.
            if ((Application.Current as App).CurrentUser?.Type == Model.ApiResult.FTApiUserInfo.TYPE_ADMIN)
            {
                // The command is read from BindingContext, so the view model must be assigned
                // before this point.
                Options.Add(new DSOptionItem
                {
                    Title = "Objektgruppe anlegen",
                    Command = (BindingContext as ObjectGroupsViewModel)?.NewObjectGroupCommand
                });
            }

            LeftAccessoryItem = new DSOptionItem()
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main,
            };
        }
    }
}
