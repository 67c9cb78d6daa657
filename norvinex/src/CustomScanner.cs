/*
 * A barcode scanner page that asks for the camera's largest resolution and uses boxScanned to
 * track whether a code has been handled since the page last appeared.
 */
namespace norvinex
{
    using System;
    using Xamarin.Forms;
    using ZXing;
    using ZXing.Net.Mobile.Forms;

    public class CustomScanner : ZXingScannerPage
    {
        public bool boxScanned { get; set; }

        public CustomScanner(StackLayout customOverlay) : base(new ZXing.Mobile.MobileBarcodeScanningOptions
        {
            AutoRotate = true,
            TryHarder = true,
            UseNativeScanning = true,
            CameraResolutionSelector = delegate (System.Collections.Generic.List<ZXing.Mobile.CameraResolution> availableResolutions)
            {
                //Sort by quality and return last element
                availableResolutions.Sort((x, y) => (x.Width + x.Height).CompareTo(y.Width + y.Height));
                // Sorted ascending by width plus height, so the last entry is the largest; for
                // example, 640x480 (1120) against 1920x1080 (3000) picks 1920x1080. Needs at least
                // one resolution.
                return availableResolutions[availableResolutions.Count - 1];
            }
        }, customOverlay)
        {
            this.boxScanned = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            boxScanned = false;
        }
    }
}
