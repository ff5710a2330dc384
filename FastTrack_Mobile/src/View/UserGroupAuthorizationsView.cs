/*
 * Builds a three-tab screen for one user group's task authorizations: object types, object groups
 * and a general list. All three tab view models are created over a single shared
 * UserGroupAuthorizationsProvider. Each tab gets its own pair of bulk authorize and unauthorize
 * options. Each option awaits the provider's bulk call and then reloads only the view model of the
 * tab it belongs to.
 */
using System;
using CalneZa.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.View
{
    public class UserGroupAuthorizationsView : DSTabView
    {
        /// <summary>
        /// userGroup must be non-null, since its Name is read immediately for the title.
        /// </summary>
        public UserGroupAuthorizationsView(FTApiUserGroup userGroup)
        {
            Title = $"Aufgaben ({userGroup.Name})";

            // One provider instance is shared by all three view models, so bulk changes made from
            // any tab go through the same object.
            var provider = new UserGroupAuthorizationsProvider(userGroup);

            var typesListView = new GroupedTextCellListView
            {
                Title = "Objekttypen",
                BindingContext = new UserGroupAuthorizationsTypesViewModel(provider)
            };
            
            typesListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben authorisieren",
                Selected = async () =>
                {
                    // The reload waits for the bulk call to finish, so the list is read back after
                    // the change; if AuthorizeAll throws, ReloadData is skipped.
                    await provider.AuthorizeAll();
                    (typesListView.BindingContext as UserGroupAuthorizationsTypesViewModel).ReloadData();
                }
            });
            typesListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben deauthorisieren",
                Selected = async () =>
                {
                    await provider.UnauthorizeAll();
                    (typesListView.BindingContext as UserGroupAuthorizationsTypesViewModel).ReloadData();
                }
            });

            var groupsListView = new GroupedTextCellListView
            {
                Title = "Objektgruppen",
                BindingContext = new UserGroupAuthorizationsGroupsViewModel(provider)
            };

            groupsListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben authorisieren",
                Selected = async () =>
                {
                    await provider.AuthorizeAll();
                    (groupsListView.BindingContext as UserGroupAuthorizationsGroupsViewModel).ReloadData();
                }
            });
            groupsListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben deauthorisieren",
                Selected = async () =>
                {
                    await provider.UnauthorizeAll();
                    (groupsListView.BindingContext as UserGroupAuthorizationsGroupsViewModel).ReloadData();
                }
            });

            // Unlike the first two tabs, the general tab uses an ungrouped list view.
            var allListView = new TextCellListView
            {
                Title = "Allgemein",
                BindingContext = new UserGroupAuthorizationsAllViewModel(provider)
            };

            allListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben authorisieren",
                Selected = async () =>
                {
                    await provider.AuthorizeAll();
                    (allListView.BindingContext as UserGroupAuthorizationsAllViewModel).ReloadData();
                }
            });
            allListView.Options.Add(new DSOptionItem
            {
                Title = "Alle Aufgaben deauthorisieren",
                Selected = async () =>
                {
                    await provider.UnauthorizeAll();
                    (allListView.BindingContext as UserGroupAuthorizationsAllViewModel).ReloadData();
                }
            });

            SetItems(typesListView, groupsListView, allListView);

            // Selected is given the Main method itself, not its result, so navigation runs only
            // when the home item is tapped.
            LeftAccessoryItem = new DSOptionItem
            {
                Image = ImageSource.FromFile("home"),
                Selected = NavigationService.Instance.Main
            };
        }
    }
}
