/*
 * Shapes a recorded task as the server sends it, together with media attachments that point to
 * uploaded files by id.
 */
using System;

namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiTaskRecord
    {
        public long TaskRecordId { get; set; }
        public long TaskId { get; set; }
        public string TaskName { get; set; }
        public string UserName { get; set; }
        public DateTime Time { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Starts as an empty array, so a record without attachments can be enumerated without a
        /// null check unless the JSON sets the field to null.
        /// </summary>
        public FTApiMediaAttachment[] Attachments { get; set; } = new FTApiMediaAttachment[0];
    }

    public class FTApiMediaAttachment
    {
        public enum MediaType
        {
            Image,
            Video
        }

        public MediaType Type { get; set; }
        /// <summary>
        /// The id of the uploaded file.
        /// </summary>
        public long Value { get; set; }
        public string Comment { get; set; }
    }

    public class FTApiFile
    {
        public long FileId { get; set; }
        public string FileName { get; set; }
    }
}
