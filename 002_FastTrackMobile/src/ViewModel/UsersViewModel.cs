using System;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel.Base;

namespace FastTrack_Mobile.ViewModel
{
    public class UsersViewModel : ListViewModel
    {
        public IDSAsyncCommand NewUserCommand { get; set; }
        public UsersViewModel() => throw new NotImplementedException("issue 6: Users, user groups and task authorizations");
    }

    public class UserGroupsViewModel : ListViewModel
    {
        public IDSAsyncCommand NewUserGroupCommand { get; set; }
        public UserGroupsViewModel() => throw new NotImplementedException("issue 6: Users, user groups and task authorizations");
    }

    public class UserGroupViewModel : DSNavigationViewModel
    {
        public UserGroupViewModel(long id) => throw new NotImplementedException("issue 6: Users, user groups and task authorizations");
    }

    public class UserGroupUsersViewModel : ListViewModel
    {
        public IDSAsyncCommand AddUserCommand { get; set; }
        public IDSAsyncCommand NewUserCommand { get; set; }
        public UserGroupUsersViewModel(FTApiUserGroup userGroup) => throw new NotImplementedException("issue 6: Users, user groups and task authorizations");
    }

    public class UserGroupAuthorizationsProvider
    {
        public UserGroupAuthorizationsProvider(FTApiUserGroup userGroup) => throw new NotImplementedException("issue 6: Users, user groups and task authorizations");
        public System.Threading.Tasks.Task AuthorizeAll() => throw new NotImplementedException();
        public System.Threading.Tasks.Task UnauthorizeAll() => throw new NotImplementedException();
    }

    public class UserGroupAuthorizationsTypesViewModel : GroupListViewModel
    {
        public UserGroupAuthorizationsTypesViewModel(UserGroupAuthorizationsProvider provider) => throw new NotImplementedException("issue 6");
    }

    public class UserGroupAuthorizationsGroupsViewModel : GroupListViewModel
    {
        public UserGroupAuthorizationsGroupsViewModel(UserGroupAuthorizationsProvider provider) => throw new NotImplementedException("issue 6");
    }

    public class UserGroupAuthorizationsAllViewModel : ListViewModel
    {
        public UserGroupAuthorizationsAllViewModel(UserGroupAuthorizationsProvider provider) => throw new NotImplementedException("issue 6");
    }
}
