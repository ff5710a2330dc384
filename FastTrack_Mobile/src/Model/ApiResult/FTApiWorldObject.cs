using System.Collections.Generic;

namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiWorldObject
    {
        public long InternalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FTApiObjectTypeShort Type { get; set; }
        public FTApiObjectGroupShort Group { get; set; }
        public FTApiWorldId[] WorldIds { get; set; } = new FTApiWorldId[0];
        public FTApiWorldObjectParent[] Parents { get; set; } = new FTApiWorldObjectParent[0];
        public FTApiWorldObjectChild[] Children { get; set; } = new FTApiWorldObjectChild[0];
        public FTApiTaskRecord[] TaskRecords { get; set; } = new FTApiTaskRecord[0];
        public List<FTApiActivityRecord> ActivityRecords { get; set; } = new List<FTApiActivityRecord>();
        /// <summary>
        /// The object's values of its type's parameters.
        /// </summary>
        public List<FTApiParameterValue> ParameterValues { get; set; } = new List<FTApiParameterValue>();
    }

    /// <summary>
    /// A code, tag serial or other id under which an object is found; the description tells what
    /// it is (tires name the wheel position here).
    /// </summary>
    public class FTApiWorldId
    {
        public string WorldId { get; set; }
        public string Description { get; set; }
    }

    public class FTApiWorldObjectParent
    {
        public long InternalId { get; set; }
        public string Name { get; set; }
        public FTApiObjectTypeShort Type { get; set; }
    }

    public class FTApiWorldObjectChild
    {
        public long InternalId { get; set; }
        public string Name { get; set; }
        public FTApiObjectTypeShort Type { get; set; }
    }

    public class FTApiParameterValue
    {
        public long ParameterId { get; set; }
        public string Value { get; set; }
    }
}
