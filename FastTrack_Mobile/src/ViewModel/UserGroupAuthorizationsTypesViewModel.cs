namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// The group's rights on the object-type tasks, in sections by object type.
    /// </summary>
    public class UserGroupAuthorizationsTypesViewModel : UserGroupAuthorizationsSectionsViewModel
    {
        public UserGroupAuthorizationsTypesViewModel(UserGroupAuthorizationsProvider provider)
            : base(provider, x => x.Type?.TypeId, x => x.Type.Name)
        {
        }
    }
}
