namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The group's rights on the object-group tasks, in sections by object group.
    /// </summary>
    public class UserGroupAuthorizationsGroupsViewModel : UserGroupAuthorizationsSectionsViewModel
    {
        public UserGroupAuthorizationsGroupsViewModel(UserGroupAuthorizationsProvider provider)
            : base(provider, x => x.Group?.GroupId, x => x.Group.Name)
        {
        }
    }
}
