namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiUserInfo
    {
        public const int TYPE_USER = 0;
        public const int TYPE_ADMIN = 1;

        public long UserId { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Null for a user that belongs to no group.
        /// </summary>
        public FTApiUserGroup Group { get; set; }
        public bool ObjectAssignmentEnabled { get; set; }
    }

    /// <summary>
    /// Answer of a login or a token refresh.
    /// </summary>
    public class FTApiLogin
    {
        public string Token { get; set; }
        public FTApiUserInfo User { get; set; }
    }
}
