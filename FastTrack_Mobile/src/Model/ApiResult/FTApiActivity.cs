using System;
using System.Collections.Generic;

namespace FastTrack_Mobile.Model.ApiResult
{
    /// <summary>
    /// Recording one of the starting tasks on an object opens an activity record there; recording
    /// one of the ending tasks finishes it.
    /// </summary>
    public class FTApiActivity
    {
        public long ActivityId { get; set; }
        public string Name { get; set; }
        public List<FTApiTask> StartingTasks { get; set; } = new List<FTApiTask>();
        public List<FTApiTask> EndingTasks { get; set; } = new List<FTApiTask>();
    }

    public class FTApiActivityRecord
    {
        public long ActivityRecordId { get; set; }
        public string ActivityName { get; set; }
        public bool Finished { get; set; }
        public FTApiTaskRecord StartRecord { get; set; }
        /// <summary>
        /// Null while the activity is open.
        /// </summary>
        public FTApiTaskRecord EndRecord { get; set; }
    }
}
