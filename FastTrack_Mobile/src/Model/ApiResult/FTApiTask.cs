namespace FastTrack_Mobile.Model.ApiResult
{
    /// <summary>
    /// A task is for an object type, for an object group, or general when it has neither.
    /// </summary>
    public class FTApiTaskShort
    {
        public long TaskId { get; set; }
        public string Name { get; set; }
        public FTApiObjectTypeShort Type { get; set; }
        public FTApiObjectGroupShort Group { get; set; }
    }

    public class FTApiTask : FTApiTaskShort
    {
        public bool EditableInApp { get; set; } = true;
    }
}
