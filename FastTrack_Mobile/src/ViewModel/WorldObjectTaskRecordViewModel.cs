/*
 * Turns one task record into fixed display values when it is constructed: the user, the formatted
 * time, the text, media rows built from the record, and one map circle at the recorded position.
 * Selecting a media row opens it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.View.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// One task record: who recorded it when, its text, its attachments and where it was recorded.
    /// </summary>
    public class WorldObjectTaskRecordViewModel : DSNavigationViewModel
    {
        public string UserName { get; private set; }
        public string DateString { get; private set; }
        public string Text { get; private set; }
        public List<MediaRecordViewModel> Attachments { get; private set; }
        public bool HasAttachments => Attachments.Count > 0;
        public List<MapCircle> LocationCircles { get; private set; }

        public ICommand MediaSelectedCommand { get; set; }

        public WorldObjectTaskRecordViewModel(FTApiTaskRecord taskRecord)
        {
            UserName = taskRecord.UserName;
            // ToLocalTime treats a time whose Kind is Unspecified as UTC. The format is a
            // two-digit day and month, a four-digit year and a 24-hour clock.
            DateString = FormatTime(taskRecord.Time);
            Text = taskRecord.Text;
            Attachments = MediaRecordViewModel.From(new[] { taskRecord });
            // The circle has a fixed radius of 25 and an opaque pure blue (alpha 255, blue 255).
            LocationCircles = new List<MapCircle>
            {
                new MapCircle { Latitude = taskRecord.Latitude, Longitude = taskRecord.Longitude, Radius = 25, Color = Mapsui.Styles.Color.FromArgb(255, 0, 0, 255) }
            };
            MediaSelectedCommand = new Command<MediaRecordViewModel>(x => x.Open());
        }

        /// <summary>
        /// A record's time as local date and time.
        /// </summary>
        public static string FormatTime(DateTime time) => time.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
    }
}
