/*
 * Opens a modal camera scanner for 1D barcodes and QR codes and hands the first decoded text back
 * to an awaiting caller. ShowAsync stores a TaskCompletionSource on the dialog; the scan and
 * cancel handlers both close it, and OnDetach then completes that task with Result, which stays
 * null on cancel. AskWorldIdAsync lets the user pick between a code scan, an NFC read or typed
 * input, and ParseCode reduces scanned text to a world id. OnAppear builds a fresh scanner view
 * each time the dialog appears, and OnDisappear tears it down and drops it, so OnDisappear relies
 * on OnAppear having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using CalneZa.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Newtonsoft.Json.Linq;

namespace FastTrack_Mobile.View.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanDialog : DSNavigationView
    {
		public static async Task<string> ShowAsync()
		{
            // The permission is only checked here, not requested; without it the user gets an
            // alert and the caller gets null.
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Die App hat keinen Zugriff auf die Kamera");
                return null;
            }

			// The task stays pending until OnDismissed fires from OnDetach, so the awaiting caller
			// resumes only after the modal is gone.
			var tcs = new TaskCompletionSource<string>();

			var alert = new ScanDialog
			{
                AttachedObject = tcs
			};

			alert.OnScan = async (alert, attachment) => await alert?.Dismiss();
            alert.OnCancel = async (alert, attachment) => await alert?.Dismiss();
            // Result is set only by a scan, so a cancel completes the task with null.
            alert.OnDismissed = (alert, attachment) => (attachment as TaskCompletionSource<string>)?.SetResult(alert.Result);

            await DSAlertView.DefaultNavigationPage.PushModalView(alert, true, false);

            // Outside taps are turned off so that the scan and cancel handlers, which complete the
            // task, are the ways out.
            DSAlertView.DefaultNavigationPage.DismissModalOnTapOutside = false;

            return await tcs.Task;
		}

        /// <summary>
        /// The world id in a scanned code: the "id" of a JSON code, a plain id, or the worldId
        /// parameter of a URL; null for anything else and for no code.
        /// </summary>
        public static string ParseCode(string dialogResult)
        {
            string scanResult = null;
            if (dialogResult != null)
            {
                // Text that is not a JSON object makes JObject.Parse throw, and the catch block
                // then tries the plain-id and URL forms; JSON without an "id" yields null and
                // skips them.
                try
                {
                    var jsonResult = JObject.Parse(dialogResult);
                    if (jsonResult.Value<string>("id") != null)
                        scanResult = jsonResult.Value<string>("id");
                }
                catch (Exception)
                {
                    // A plain id may hold only letters, digits, '_', '-' and '.'; any other
                    // character, such as ':' or '/', rules it out.
                    if (dialogResult.All((c) => { return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.'; }))
                    {
                        scanResult = dialogResult;
                    }
                    else if (dialogResult.StartsWith("http") && dialogResult.Contains("worldId="))
                    {
                        // The 8 skips the length of "worldId="; for text ending in
                        // "?worldId=w1&x=2", the value runs up to the next '&' and gives "w1".
                        int startIndex = dialogResult.IndexOf("worldId=") + 8;
                        int endIndex = dialogResult.IndexOf("&", startIndex);
                        // With no '&' after the parameter, the value runs to the end of the text.
                        if (endIndex < 0)
                            endIndex = dialogResult.Length;
                        // An empty value, as in "worldId=&x=1", leaves the result null.
                        if (endIndex > startIndex)
                        {
                            scanResult = dialogResult.Substring(startIndex, endIndex - startIndex);
                        }
                    }
                }
            }
            return scanResult;
        }

        /// <summary>
        /// Asks how to read a world id (code scan, NFC tag or typed value) and reads it; null when
        /// cancelled or nothing usable was read.
        /// </summary>
        public static async Task<string> AskWorldIdAsync()
        {
            var options = new string[] { "Code Scannen", "NFC-Tag Scannen", "Manuelle Eingabe" };
            var result = await DSAlertView.ShowActionAlertAsync(null, "Abbrechen", null, options);

            // Cancel or an unknown result reads nothing.
            var index = Array.IndexOf(options, result);
            if (index == 0)
                return ParseCode(await ShowAsync());
            if (index == 1)
                return await NFCDialog.ShowAsync();
            if (index == 2)
            {
                // Typed text is returned as entered, without going through ParseCode.
                var dialogResult = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig { InputType = Acr.UserDialogs.InputType.Name, OkText = "OK", CancelText = "Abbrechen", Title = "Wert eingeben" });
                if (dialogResult.Ok && !string.IsNullOrWhiteSpace(dialogResult.Text))
                    return dialogResult.Text;
            }
            return null;
        }

		public ScanDialog ()
		{
			InitializeComponent ();
		}

		public String Result { get; set; }

		public Action<ScanDialog, Object> OnScan { get; set; }
        public Action<ScanDialog, Object> OnCancel { get; set; }

        public Action<ScanDialog, Object> OnDismissed { get; set; }
        private bool ShouldAutofocus { get; set; }
        private ZXing.Net.Mobile.Forms.ZXingScannerView ScannerView { get; set; }

        public override void OnAppear()
        {
            base.OnAppear();

            // Re-enabled on each appearance because OnDisappear clears it, which is what stops the
            // autofocus timer.
            ShouldAutofocus = true;

            // OnDisappear sets ScannerView to null, so every appearance builds and inserts a new
            // scanner view.
            if (ScannerView == null)
            {
                ScannerView = new ZXingScannerView
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    HeightRequest = 300,
                    BackgroundColor = Color.Black,
                    IsScanning = true,
                    IsAnalyzing = true
                };

                ScannerView.Options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.All_1D, BarcodeFormat.QR_CODE
                },
                    CameraResolutionSelector = SelectScanResolution,
                    UseNativeScanning = false,
                    TryHarder = true,
                    TryInverted = true,
                    AutoRotate = false
                };

                // This handler is removed in OnDisappear, so a dropped view no longer delivers
                // results.
                ScannerView.OnScanResult += ZXingScannerView_OnScanResult;

                // Inserting at index 0 places the camera view beneath the grid's other children.
                ScannerContainerGrid.Children.Insert(0, ScannerView);

                // Autofocuses every two seconds; returning false ends the timer once autofocus is
                // off, the view is gone or scanning has stopped after a scan or cancel.
                Device.StartTimer(new TimeSpan(0, 0, 0, 2, 0), delegate
                {
                    if (ShouldAutofocus)
                        if (ScannerView?.IsScanning ?? false)
                        {
                            ScannerView.AutoFocus();
                            return true;
                        }

                    return false;
                });

                // The torch control is shown only when the device reports a torch.
                TorchLayout.IsVisible = ScannerView.HasTorch;
            }
        }

        public override void OnDisappear()
        {
            base.OnDisappear();

            ShouldAutofocus = false;
            ScannerView.IsScanning = false;
            ScannerView.IsAnalyzing = false;

            ScannerView.OnScanResult -= ZXingScannerView_OnScanResult;

            // The torch is switched off before the view is removed.
            if (ScannerView.HasTorch)
                ScannerView.IsTorchOn = false;

            ScannerContainerGrid.Children.Remove(ScannerView);
            ScannerView = null;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            OnDismissed?.Invoke(this, AttachedObject);
        }

        void Handle_Cancel (object sender, EventArgs e)
        {
            // Stopping the scanner prevents further results while the cancel is handled.
            lock (this)
            {
                ScannerView.IsScanning = false;
            }

            Device.BeginInvokeOnMainThread(() => OnCancel?.Invoke(this, AttachedObject));
        }

        void ZXingScannerView_OnScanResult(Result result)
        {
            lock (this)
            {
                ScannerView.IsScanning = false;
            }

            // Result and the callbacks are handled on the main thread; the null check keeps only
            // the first result if several arrive before scanning stops.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Result == null)
                {
                    Result = result.Text;
                    OnScan?.Invoke(this, AttachedObject);
                } 
            });
        }

        public async Task Dismiss()
        {
            // Popping the modal leads to OnDetach, which invokes OnDismissed.
            await NavigationPage?.PopModalView(false);
        }

        public CameraResolution SelectScanResolution(List<CameraResolution> availableResolutions)
        {
            var ratioTolerance = 0.1; //Ratio zwischen Höhe und Breite der Scannerview. Hier wird also 10% Toleranz eingestellt
            
            var goodOptions = new List<CameraResolution>();
            
            //Versuchen, eine Resultion mit gutem Breitenverhältnis zu finden
            foreach (var r in availableResolutions)
            {
                // With the 300 by 300 view the target ratio is 1.0, so 640x480 (1.33) and 1280x720
                // (1.78) are filtered out while 720x720 is kept.
                if (Math.Abs((double)r.Width / r.Height - ScannerView.WidthRequest / ScannerView.HeightRequest) > ratioTolerance)
                    continue;

                goodOptions.Add(r);
            }

            //Wenn Eine Resultion gefunden worden ist, die bisher nicht gefiltert worden ist, dann nutze diese erste in der Resultionenliste
            if (goodOptions.Count > 0)
            {
                //Ist die erste Resultion im Array eine mit kleiner Auflösung, dann nimm diese.
                //Sonst nimm die mittlere aus der Liste
                if (goodOptions[0].Width < 1200)
                    return goodOptions[0];

                // Among five good options whose first is 1200 or wider, index 5 / 2 = 2 is taken.
                return goodOptions[goodOptions.Count / 2];
            }

            //Ist keine "gute" Resultion gefunden worden, dann sortiere nach der kleinsten Abweichung vom Verhältnis.
            var fallbackOptions = new List<CameraResolution>(availableResolutions);
            // Sorted by how far each width-to-height ratio lies from the view's ratio, closest
            // first.
            fallbackOptions.Sort((x, y) => Math.Abs((double)x.Width / x.Height - ScannerView.WidthRequest / ScannerView.HeightRequest).CompareTo(Math.Abs((double)y.Width / y.Height - ScannerView.WidthRequest / ScannerView.HeightRequest)));

            //Dann gehe durch die Liste durch, bis eine Resolution gefunden wird, die groß genug ist
            foreach (var r in fallbackOptions)
            {  
                // Both sides are compared with 1.5 times the width request, 450 pixels, so 640x480
                // qualifies because 640 > 450.
                if (r.Width > ScannerView.WidthRequest*1.5 || r.Height > ScannerView.WidthRequest * 1.5)
                    return r;
            }

            //Wenn keine groß genug war, dann nimm die erste der sortierten Liste
            return fallbackOptions.FirstOrDefault();

        }

        /// <summary>
        /// The switch is set from IsTorchOn after toggling, so it shows the torch's actual state;
        /// taps do nothing when scanning has stopped or there is no torch.
        /// </summary>
        void Torch_Tapped(object sender, EventArgs e)
        {
            lock (this)
            {
                if (ScannerView.IsScanning)
                    if (ScannerView.HasTorch)
                    {
                        ScannerView.ToggleTorch();
                        TorchSwitch.IsToggled = ScannerView.IsTorchOn;
                    }
            }
        }
    }
}
