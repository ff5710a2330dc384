/*
 * Shows a modal NFC scan dialog and returns the serial number of the scanned tag as an awaitable
 * string. ShowAsync checks NFC, gives the dialog a TaskCompletionSource as its attached object and
 * pushes it modally. Attaching subscribes to the plugin's events and starts listening. Detaching
 * stops listening, unsubscribes and fires OnDismissed, which completes the task with Result. A
 * received message sets Result and fires OnScan, which dismisses; cancelling, NFC being switched
 * off or a cancelled iOS session dismiss without setting Result.
 */
using System;
using System.Threading.Tasks;
using CalneZa.View;
using CalneZa.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.NFC;
using Acr.UserDialogs;

namespace FastTrack_Mobile.View.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NFCDialog : DSNavigationView
    {
        public static async Task<string> ShowAsync()
        {
            // If NFC is unsupported, unavailable or switched off, an alert is shown (not awaited)
            // and the method returns null without pushing the dialog.
            if (!CrossNFC.IsSupported || !CrossNFC.Current.IsAvailable || !CrossNFC.Current.IsEnabled)
            {
                UserDialogs.Instance.Alert("NFC nicht verfügbar", null, null);
                return null;
            }

            // The caller awaits this task. It is completed only through OnDismissed, so ShowAsync
            // finishes when the dialog is removed, not when a tag is read.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            NFCDialog dialogView = new NFCDialog()
            {
                AttachedObject = tcs
            };

            dialogView.OnScan = async (alert, attachment) =>
            {
                await alert.Dismiss();
            };

            dialogView.OnCancel = async (alert, attachment) =>
            {
                await alert.Dismiss();                
            };

            // Runs from OnDetach, so every way of closing ends ShowAsync. The result is null
            // unless a message was read before the dismissal.
            dialogView.OnDismissed = (alert, attachment) =>
                (attachment as TaskCompletionSource<string>)?.SetResult(alert.Result);

            await DSAlertView.DefaultNavigationPage.PushModalView(dialogView);
            DSAlertView.DefaultNavigationPage.DismissModalOnTapOutside = false;

            return await tcs.Task;
        }


        public NFCDialog()
        {
            InitializeComponent();
        }

        public string Result { get; set; }

        public Action<NFCDialog, object> OnScan { get; set; }

        public Action<NFCDialog, object> OnCancel { get; set; }

        public Action<NFCDialog, object> OnDismissed { get; set; }

        public override void OnAttach()
        {
            base.OnAttach();

            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            CrossNFC.Current.OnMessagePublished += Current_OnMessagePublished;
            CrossNFC.Current.OnTagDiscovered += Current_OnTagDiscovered;
            CrossNFC.Current.OnNfcStatusChanged += Current_OnNfcStatusChanged;
            CrossNFC.Current.OniOSReadingSessionCancelled += Current_OniOSReadingSessionCancelled;
            // The handlers are attached before listening starts, so an early event still reaches
            // them.
            CrossNFC.Current.StartListening();
        }

        public override void OnDetach()
        {
            base.OnDetach();

            CrossNFC.Current.StopListening();

            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            CrossNFC.Current.OnMessagePublished -= Current_OnMessagePublished;
            CrossNFC.Current.OnTagDiscovered -= Current_OnTagDiscovered;
            CrossNFC.Current.OnNfcStatusChanged -= Current_OnNfcStatusChanged;
            CrossNFC.Current.OniOSReadingSessionCancelled -= Current_OniOSReadingSessionCancelled;

            // This is invoked last, after listening has stopped, so Result no longer changes when
            // the task is completed.
            OnDismissed?.Invoke(this, AttachedObject);
        }

        private void Current_OniOSReadingSessionCancelled(object sender, EventArgs e)
        {
            // Plugin events may arrive off the UI thread, so the dismissal is marshalled to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                TaskUtilities.FireAndForgetAsync(Dismiss());
            });
        }

        private void Current_OnNfcStatusChanged(bool isEnabled)
        {
            // Only a switch to disabled closes the dialog. Re-enabling has no effect here.
            if (!isEnabled)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TaskUtilities.FireAndForgetAsync(Dismiss());
                });
            }
        }

        private void Current_OnTagDiscovered(ITagInfo tagInfo, bool format)
        {
            
        }

        private void Current_OnMessagePublished(ITagInfo tagInfo)
        {
        }

        private void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The tag's serial number becomes the result, not the message contents.
                Result = tagInfo.SerialNumber;
                OnScan?.Invoke(this, AttachedObject);
            });
        }

        private void Handle_Cancel(object sender, EventArgs e)
        {
            OnCancel?.Invoke(this, AttachedObject);
        }

        public async Task Dismiss()
        {
            await NavigationPage?.PopModalView();
        }
    
    }
}
