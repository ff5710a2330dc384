// Stands in for ZXing.Mobile and ZXing.Net.Mobile.Forms: the camera scanner view. The phone host shows a code
// to every scanning view with ZXingScannerView.PresentCode. ZXing.Result and BarcodeFormat come from ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
        public bool UseNativeScanning { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
        public bool AutoRotate { get; set; }

        internal bool Accepts(BarcodeFormat format)
            => PossibleFormats == null || PossibleFormats.Count == 0 || PossibleFormats.Any(f => (f & format) != 0);
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        private static readonly List<WeakReference<ZXingScannerView>> LiveViews = new List<WeakReference<ZXingScannerView>>();

        /// <summary>The preview sizes of the stand-in camera, offered to Options.CameraResolutionSelector.</summary>
        public static List<CameraResolution> CameraResolutions { get; } = new List<CameraResolution>
        {
            new CameraResolution { Width = 640, Height = 480 },
            new CameraResolution { Width = 1280, Height = 720 },
            new CameraResolution { Width = 1920, Height = 1080 },
        };

        private bool isTorchOn;

        public ZXingScannerView()
        {
            lock (LiveViews)
                LiveViews.Add(new WeakReference<ZXingScannerView>(this));
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }
        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>The preview size picked when the camera delivered its first frame.</summary>
        public CameraResolution SelectedResolution { get; private set; }

        /// <summary>This phone's camera has a torch.</summary>
        public bool HasTorch => true;

        public bool IsTorchOn
        {
            get => isTorchOn;
            set => isTorchOn = value && HasTorch;
        }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>The stand-in camera has a fixed focus, so a focus request changes nothing.</summary>
        public void AutoFocus() { }

        /// <summary>Shows a QR code with this text to every live view that is scanning and analyzing.</summary>
        public static bool PresentCode(string text)
        {
            List<ZXingScannerView> views;
            lock (LiveViews)
            {
                LiveViews.RemoveAll(w => !w.TryGetTarget(out _));
                views = LiveViews.Select(w => w.TryGetTarget(out var v) ? v : null).Where(v => v != null).ToList();
            }

            bool taken = false;
            foreach (var view in views)
                taken |= view.Deliver(new Result(text, null, null, BarcodeFormat.QR_CODE));
            return taken;
        }

        private bool Deliver(Result result)
        {
            if (!IsScanning || !IsAnalyzing || OnScanResult == null || !(Options?.Accepts(result.BarcodeFormat) ?? true))
                return false;
            if (SelectedResolution == null)
                SelectedResolution = Options?.CameraResolutionSelector?.Invoke(new List<CameraResolution>(CameraResolutions))
                                     ?? CameraResolutions[0];
            OnScanResult(result);
            return true;
        }
    }
}
