/*
 * Screen model for recording one task. A record is created for the given task and, if one was
 * given, the object ID. Commands let the user choose the object, edit the text, add photos,
 * gallery images or videos, comment on or remove attachments and fix the position. Record holds
 * the data; Attachments mirrors its media for binding and is rebuilt after every change. Save
 * writes the record, starts sending and closes the screen. Leaving the screen always runs
 * CleanRecords.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    /// <summary>
    /// Records one task offline: the record lives in its own folder until it is saved (record.json
    /// written, then sent in the background); leaving without saving drops the folder.
    /// </summary>
    public class RecordTaskViewModel : DSNavigationViewModel
    {
        /// <summary>
        /// Null when CreateTaskRecord gave none; the commands dereference it without a check, and
        /// OnAppear closes the screen in that case.
        /// </summary>
        private TaskRecord Record { get; }

        public string TaskName => Record?.Task?.Name;
        public string TypeName => Record?.Task?.Type?.Name;
        public string GroupName => Record?.Task?.Group?.Name;
        /// <summary>
        /// Derived from the names, so a type or group without a name counts as absent.
        /// </summary>
        public bool HasType => TypeName != null;
        public bool HasGroup => GroupName != null;

        /// <summary>
        /// The object is chosen on this screen only when none was given.
        /// </summary>
        public bool ShowWorldId { get; }
        /// <summary>
        /// Placeholder texts stand in for an empty object ID or text.
        /// </summary>
        public string WorldId => string.IsNullOrEmpty(Record?.WorldId) ? "Objekt wählen" : Record.WorldId;
        public string Text => string.IsNullOrEmpty(Record?.Text) ? "Text eingeben" : Record.Text;

        public ObservableCollection<MediaAttachment> Attachments { get; } = new ObservableCollection<MediaAttachment>();
        /// <summary>
        /// Rebuilt on every read; RefreshAttachments raises its change so the image grid reloads.
        /// </summary>
        public List<string> AttachmentPreviews => Attachments.Select(x => x.Preview).ToList();

        public bool CanAddMedia => Record != null && (Application.Current as App).HasPermissions;
        /// <summary>
        /// Saving requires an object ID; SelectWorldId raises this change after setting one.
        /// </summary>
        public bool CanSave => !string.IsNullOrEmpty(Record?.WorldId);

        public IDSAsyncCommand WorldIdCommand { get; }
        public IDSAsyncCommand EditTextCommand { get; }
        public IDSAsyncCommand<object> MediaSelectedCommand { get; }
        public IDSAsyncCommand<MediaAttachment> MediaCommentCommand { get; }
        public IDSAsyncCommand AddPhotoCommand { get; }
        public IDSAsyncCommand AddGalleryCommand { get; }
        public IDSAsyncCommand AddVideoCommand { get; }
        public IDSAsyncCommand LocationCommand { get; }
        public IDSAsyncCommand SaveCommand { get; }

        public RecordTaskViewModel(FTApiTask task, string worldId)
        {
            // The given ID is stored as it is; ShowWorldId is true when it is null or empty.
            Record = GlobalRecordService.Instance.CreateTaskRecord(task);
            if (Record != null)
                Record.WorldId = worldId;
            ShowWorldId = string.IsNullOrEmpty(worldId);

            WorldIdCommand = new DSAsyncCommand(SelectWorldId);
            EditTextCommand = new DSAsyncCommand(EditText);
            MediaSelectedCommand = new DSAsyncCommand<object>(MediaSelected);
            MediaCommentCommand = new DSAsyncCommand<MediaAttachment>(MediaComment);
            // The three add commands share AddMedia and differ only in the capture function and
            // the media type.
            AddPhotoCommand = new DSAsyncCommand(() => AddMedia(MediaService.Service.TakePhotoAsync, FTApiMediaAttachment.MediaType.Image));
            AddGalleryCommand = new DSAsyncCommand(() => AddMedia(MediaService.Service.PickPhotoAsync, FTApiMediaAttachment.MediaType.Image));
            AddVideoCommand = new DSAsyncCommand(() => AddMedia(MediaService.Service.TakeVideoAsync, FTApiMediaAttachment.MediaType.Video));
            LocationCommand = new DSAsyncCommand(SetLocation);
            SaveCommand = new DSAsyncCommand(Save);
        }

        /// <summary>
        /// Without a user folder nothing can be recorded; the screen closes once it is shown.
        /// </summary>
        public override void OnAppear()
        {
            base.OnAppear();
            if (Record == null)
            {
                UserDialogs.Instance.Alert("Die Aufgabe kann nicht gespeichert werden", "Es ist ein Fehler aufgetreten");
                NavigationService.Instance.Pop();
            }
        }

        /// <summary>
        /// Saved records keep their folder; an unsaved one is dropped.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            GlobalRecordService.Instance.CleanRecords();
        }

        private async Task SelectWorldId()
        {
            var worldId = await ScanDialog.AskWorldIdAsync();
            // Cancelled or blank input keeps the previous ID; otherwise it is trimmed, so " A12 "
            // becomes "A12".
            if (string.IsNullOrWhiteSpace(worldId))
                return;
            Record.WorldId = worldId.Trim();
            OnPropertyChanged(nameof(WorldId));
            OnPropertyChanged(nameof(CanSave));
        }

        private async Task EditText()
        {
            // The prompt starts with the current text; an empty answer is accepted and brings the
            // placeholder back.
            var text = await Prompt("Text eingeben", Record.Text);
            if (text == null)
                return;
            Record.Text = text;
            OnPropertyChanged(nameof(Text));
        }

        /// <summary>
        /// The text entered, or null when the prompt was cancelled.
        /// </summary>
        private static async Task<string> Prompt(string title, string text)
        {
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = "OK",
                CancelText = "Abbrechen",
                Title = title,
                Text = text
            });
            return result.Ok ? result.Text : null;
        }

        private async Task AddMedia(Func<Task<string>> capture, FTApiMediaAttachment.MediaType type)
        {
            // A null path means the capture was cancelled, and nothing is added.
            var path = await capture();
            if (path == null)
                return;
            // Record owns the media list; Attachments is only refreshed from it.
            Record.AddMedia(path, type);
            RefreshAttachments();
        }

        /// <summary>
        /// Reached from an attachment or from its preview in the image grid.
        /// </summary>
        private async Task MediaSelected(object selected)
        {
            // The argument is either an attachment or a preview string from the grid; with equal
            // previews, the first matching attachment wins.
            var media = selected as MediaAttachment ?? Attachments.FirstOrDefault(x => Equals(x.Preview, selected));
            if (media == null)
                return;
            string[] options = { "Anzeigen", "Entfernen" };
            // Any other answer, such as cancel, matches neither option and does nothing.
            var choice = await DSAlertView.ShowActionAlertAsync("Anhang", "Abbrechen", null, options);
            if (choice == options[0])
            {
                var hint = media.Type == FTApiMediaAttachment.MediaType.Video ? MediaPreviewTypeHint.Video : MediaPreviewTypeHint.Image;
                NavigationService.Instance.MediaPreview(media.GetFullFilepath(), hint, media.Comment);
            }
            else if (choice == options[1])
            {
                Record.RemoveMedia(media);
                RefreshAttachments();
            }
        }

        private async Task MediaComment(MediaAttachment media)
        {
            var comment = await Prompt("Kommentar eingeben", media.Comment);
            if (comment == null)
                return;
            // The comment is changed on the attachment object itself; the refresh redraws the
            // list.
            media.Comment = comment;
            RefreshAttachments();
        }

        private void RefreshAttachments()
        {
            // Cleared and refilled so the collection always mirrors Record.MediaAttachments in its
            // order.
            Attachments.Clear();
            foreach (var media in Record.MediaAttachments)
                Attachments.Add(media);
            OnPropertyChanged(nameof(AttachmentPreviews));
        }

        /// <summary>
        /// Takes the device's current position for the record and names it.
        /// </summary>
        private async Task SetLocation()
        {
            // Both values are stored before the check, so an unknown position overwrites earlier
            // coordinates with null.
            Record.Latitude = LocationService.Instance.CurrentLatitude;
            Record.Longitude = LocationService.Instance.CurrentLongitude;
            if (Record.Latitude == null || Record.Longitude == null)
            {
                UserDialogs.Instance.Alert("Die aktuelle Position ist nicht bekannt", "Standort");
                return;
            }
            // The location list is updated before the name of the position is looked up in it.
            await GlobalRecordService.Instance.UpdateLocationList();
            UserDialogs.Instance.Alert(GlobalRecordService.Instance.LocationNameForLatLong(Record.Latitude.Value, Record.Longitude.Value), "Standort");
        }

        private Task Save()
        {
            // Checked again because the command can run while CanSave is false.
            if (!CanSave)
                return Task.CompletedTask;
            // Written first, so the record is on disk when SendRecords starts and before the
            // screen is popped.
            Record.Save();
            GlobalRecordService.Instance.SendRecords();
            NavigationService.Instance.Pop();
            return Task.CompletedTask;
        }
    }
}
