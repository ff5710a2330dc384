/*
 * Turns the attachments of task records into list rows with a preview, the record's formatted time
 * and the attachment's comment. Open shows the full-size media.
 */
using System.Collections.Generic;
using System.Linq;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// One image or video attached to a task record, with its preview; opening it shows it full size.
    /// </summary>
    public class MediaRecordViewModel
    {
        public ImageSource Preview { get; set; }
        public string DateString { get; set; }
        public string Comment { get; set; }
        private string Url { get; set; }
        private MediaPreviewTypeHint TypeHint { get; set; }

        /// <summary>
        /// The attachments of the records, in their order.
        /// </summary>
        public static List<MediaRecordViewModel> From(IEnumerable<FTApiTaskRecord> records) =>
            (records ?? Enumerable.Empty<FTApiTaskRecord>()).SelectMany(record => (record.Attachments ?? new FTApiMediaAttachment[0]).Select(attachment =>
            {
                // Null records or null attachment arrays count as empty, and rows follow the
                // record order, then the attachment order. The attachment's Value is turned into a
                // server file URL.
                var url = FTApiService.Instance.FileUrl(attachment.Value);
                var image = attachment.Type == FTApiMediaAttachment.MediaType.Image;
                return new MediaRecordViewModel
                {
                    Preview = image ? ImageSource.FromUri(new System.Uri(url)) : ImageSource.FromFile("video"),
                    DateString = WorldObjectTaskRecordViewModel.FormatTime(record.Time),
                    Comment = attachment.Comment,
                    Url = url,
                    TypeHint = image ? MediaPreviewTypeHint.Image : MediaPreviewTypeHint.Video
                };
            })).ToList();

        /// <summary>
        /// Passes the stored URL, the image or video hint and the comment to the media preview
        /// screen.
        /// </summary>
        public void Open() => NavigationService.Instance.MediaPreview(Url, TypeHint, Comment);
    }
}
