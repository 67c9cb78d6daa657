// Stands in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms: the scanning options, the scanner
// page (its camera is the launcher's `scan TEXT`) and the Android init/permission hooks.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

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
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool UseNativeScanning { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    using ZXing.Mobile;

    public delegate void ScanResultDelegate(Result result);

    /// <summary>Shows the overlay as its content; while on screen it scans and analyzes.</summary>
    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
            if (customOverlay != null) Content = customOverlay;
        }

        public event ScanResultDelegate OnScanResult;
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }

        public void ToggleTorch() => Headless.Phone.Line("[scanner] torch: no light on this device");
        public void AutoFocus() => Headless.Phone.Line("[scanner] autofocus: fixed focus on this device");

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (options.CameraResolutionSelector != null)
            {
                var chosen = options.CameraResolutionSelector(new List<CameraResolution>
                {
                    new CameraResolution { Width = 1280, Height = 720 },
                    new CameraResolution { Width = 640, Height = 480 },
                    new CameraResolution { Width = 1920, Height = 1080 },
                });
                if (chosen != null) Headless.Phone.Line("[scanner] camera " + chosen.Width + "x" + chosen.Height);
            }
            IsScanning = IsAnalyzing = true;
            Headless.Phone.Scanner = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsScanning = IsAnalyzing = false;
            if (Headless.Phone.Scanner == this) Headless.Phone.Scanner = null;
        }

        // As on a phone, results come from the camera's thread, not the main thread.
        internal void Raise(Result result) =>
            System.Threading.Tasks.Task.Run(() => OnScanResult?.Invoke(result)).Wait();
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        // The camera permission is always granted here, so there is nothing to forward.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
