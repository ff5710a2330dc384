using System.Collections.Generic;
using System.IO;
using System.Text;
using FastTrack_Mobile.Model.ApiResult;
using Newtonsoft.Json;

namespace FastTrack_Mobile.Model
{
    /// <summary>
    /// A task recorded offline. It lives in a folder of its own holding the media files; writing
    /// record.json into the folder marks the record as saved and ready to be sent.
    /// </summary>
    public class TaskRecord
    {
        public const string RecordFileName = "record.json";

        public TaskRecord()
        {
        }

        public TaskRecord(string folderPath, FTApiTask task)
        {
            FolderPath = folderPath;
            Task = task;
        }

        [JsonIgnore]
        public string FolderPath { get; set; }

        public FTApiTask Task { get; set; }
        public long? InternalObjectId { get; set; }
        public string WorldId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string Text { get; set; }
        public List<MediaAttachment> MediaAttachments { get; set; } = new List<MediaAttachment>();

        /// <summary>
        /// Copies the file into the record's folder under a new name and adds it as an attachment.
        /// </summary>
        public MediaAttachment AddMedia(string sourcePath, FTApiMediaAttachment.MediaType type)
        {
            var fileName = System.Guid.NewGuid().ToString() + Path.GetExtension(sourcePath);
            File.Copy(sourcePath, Path.Combine(FolderPath, fileName));
            var media = new MediaAttachment { FileName = fileName, Type = type, FolderPath = FolderPath };
            MediaAttachments.Add(media);
            return media;
        }

        public void RemoveMedia(MediaAttachment media)
        {
            MediaAttachments.Remove(media);
            var path = media.GetFullFilepath();
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Writes record.json, after which the record counts as pending.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(Path.Combine(FolderPath, RecordFileName), JsonConvert.SerializeObject(this), Encoding.UTF8);
        }
    }

    /// <summary>
    /// A photo or video of a task record, stored in the record's folder.
    /// </summary>
    public class MediaAttachment
    {
        [JsonIgnore]
        public string FolderPath { get; set; }

        public string FileName { get; set; }
        public FTApiMediaAttachment.MediaType Type { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// What the record screen shows for it: the photo itself, or the video image.
        /// </summary>
        [JsonIgnore]
        public string Preview => Type == FTApiMediaAttachment.MediaType.Image ? GetFullFilepath() : "video";

        public string GetFullFilepath()
        {
            return Path.Combine(FolderPath, FileName);
        }
    }
}
