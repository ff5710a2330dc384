using System;
using System.Threading.Tasks;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Subviews;
using FastTrack_Mobile.View;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.View.WorldObjectSpecialViews;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.Service
{
    /// <summary>
    /// Every screen change of the app: each method pushes the view it names on the main page's
    /// container; Authorize, Login and Main replace the whole stack.
    /// </summary>
    public class NavigationService
    {
        public static NavigationService Instance => _sharedService.Value;
        private static readonly Lazy<NavigationService> _sharedService = new Lazy<NavigationService>(() => new NavigationService());

        private DSNavigationPage Page => Application.Current.MainPage as DSNavigationPage;

        private void Push(DSNavigationView view) => Page.Container.Push(view);

        public void Pop() => Page.Container.Pop();

        public void Authorize() => Page.Container.SetRoot(new AuthorizationView());

        /// <summary>
        /// Shows the login screen, or the main menu when a stored session is still valid.
        /// </summary>
        public void Login()
        {
            var user = (Application.Current as App).CurrentUser;
            if (FTApiService.Instance.IsAuthorized && user != null)
            {
                GlobalRecordService.UserIdentifier = user.UserId.ToString();
                ResumeSessionAsync().FireAndForgetAsync();
            }
            else
            {
                Page.Container.SetRoot(new LoginView());
            }
        }

        /// <summary>
        /// A stored session goes on unless the server refuses its token; without an answer it is
        /// kept.
        /// </summary>
        private async Task ResumeSessionAsync()
        {
            var app = Application.Current as App;
            if (await FTApiService.Instance.RefreshAccessToken() == false)
            {
                app.Logout();
                return;
            }
            FTApiService.Instance.PersistAccessToken(app.Properties);
            await app.SavePropertiesAsync();
            Main();
            await LoginViewModel.StartSessionAsync();
            // The menu was built before the tire types were known (its "Neuer Reifensatz" entry).
            (Page.Container.TopView?.BindingContext as MainMenuViewModel)?.ReloadData();
        }

        public void Main() => Page.Container.SetRoot(new MainMenuView());

        public void Users() => Push(new UsersView());

        public void User(long userId) => Push(new UserView(userId));

        public void UserGroups() => Push(new UserGroupsView());

        public void UserGroup(long groupId) => Push(new UserGroupView(groupId));

        public void UserGroupUsers(FTApiUserGroup userGroup) => Push(new UserGroupUsersView(userGroup));

        public void UserGroupAuthorizations(FTApiUserGroup userGroup) => Push(new UserGroupAuthorizationsView(userGroup));

        public void Tasks() => Push(new TasksView());

        public void Task(long taskId) => Push(new TaskView(taskId));

        public void Activities() => Push(new ActivitiesView());

        public void Activity(FTApiActivity activity) => Push(new ActivityView(activity));

        public void Locations() => Push(new LocationsView());

        public void NewLocation() => Push(new LocationNewView());

        public void ObjectTypes() => Push(new ObjectTypesView());

        public void ObjectType(long typeId) => Push(new ObjectTypeView(typeId));

        public void ObjectTypeParameterData(ObjectTypeParameterDataViewModel viewModel) => Push(new ObjectTypeParameterDataView(viewModel));

        public void ObjectGroups() => Push(new ObjectGroupsView());

        public void ObjectGroup(FTApiObjectGroupShort group) => Push(new ObjectGroupView(group.GroupId));

        public void ObjectGroupObjects(FTApiObjectGroup group) => Push(new ObjectGroupObjectsView(group));

        /// <summary>
        /// Opens an object by its id or its world id; an unknown world id offers to create the
        /// object, below worldObject when one is given.
        /// </summary>
        public void Object(long? objectId = null, string worldId = null, string worldIdDescription = null, FTApiWorldObject worldObject = null) =>
            Push(new WorldObjectView(objectId, worldId, worldIdDescription, worldObject));

        public void ObjectChildren(FTApiWorldObject worldObject) => Push(new WorldObjectChildrenView(worldObject));

        public void ObjectWorldIds(FTApiWorldObject worldObject) => Push(new WorldObjectWorldIdsView(worldObject));

        public void ObjectHistory(FTApiWorldObject worldObject) => Push(new WorldObjectHistoryView(worldObject));

        public void ObjectTaskRecords(FTApiWorldObject worldObject) => Push(new WorldObjectTaskRecordsView(worldObject));

        public void ObjectTaskRecord(FTApiTaskRecord taskRecord) => Push(new WorldObjectTaskRecordView(taskRecord));

        public void MediaPreview(string source, MediaPreviewTypeHint typeHint, string description) => Push(new MediaPreviewView(source, typeHint, description));

        public void RecordTaskSelection(string worldId = null, long typeFilter = 0, long groupFilter = 0) => Push(new RecordTaskSelectionView(worldId, typeFilter, groupFilter));

        public void RecordTask(FTApiTask task, string worldId = null) => Push(new RecordTaskView(task, worldId));

        public void TireObjectNFC(FTApiWorldObject tire) => Push(new TireNFCView(tire));

        public void TireObjectDetails(FTApiWorldObject tire) => Push(new TireDetailsView(tire));

        public void TireNew() => Push(new TireNewView());
    }
}
