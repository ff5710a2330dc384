using System.Collections.Generic;

namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiObjectGroupShort
    {
        public long GroupId { get; set; }
        public string Name { get; set; }
        public FTApiObjectTypeShort Type { get; set; }
    }

    public class FTApiObjectGroup : FTApiObjectGroupShort
    {
        /// <summary>
        /// The groups this group links to.
        /// </summary>
        public List<FTApiObjectGroupShort> Links { get; set; } = new List<FTApiObjectGroupShort>();
        /// <summary>
        /// The groups that link to this group.
        /// </summary>
        public List<long> LinkingObjectGroupIds { get; set; } = new List<long>();
        /// <summary>
        /// The page of the group's objects that was asked for.
        /// </summary>
        public List<FTApiWorldObjectChild> Objects { get; set; } = new List<FTApiWorldObjectChild>();
        public int ObjectCount { get; set; }
    }
}
