using System.Collections.Generic;

namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiUserGroup
    {
        public long GroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<FTApiUserInfo> Users { get; set; } = new List<FTApiUserInfo>();
        public List<FTApiUserGroupAuthorization> Authorizations { get; set; } = new List<FTApiUserGroupAuthorization>();
    }

    /// <summary>
    /// One right of a user group on one task; a group that may read and write a task holds two.
    /// </summary>
    public class FTApiUserGroupAuthorization
    {
        public enum AuthorizationType
        {
            Read,
            Write
        }

        public FTApiTaskShort Task { get; set; }
        public AuthorizationType Type { get; set; }
    }
}
