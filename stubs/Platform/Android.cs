// Stands in for Mono.Android: the activity, bundle, context, attribute and enum types the app's
// Droid code names, Android.Graphics (handed on to SkiaSharp) and the print framework with the
// WebView it prints (the printed HTML goes to a file in the device's Personal folder).
using System;
using System.IO;
using SkiaSharp;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content
{
    public class Context
    {
        public const string PrintService = "print";
        /// <summary>
        /// Only the print service exists here; any other name gives null, whereas Android serves
        /// many system service names.
        /// </summary>
        public virtual object GetSystemService(string name) => name == PrintService ? new Android.Print.PrintManager() : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Resource ids are fixed numbers here, so there is nothing to update.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            var decoded = SKBitmap.Decode(bytes);
            return decoded == null ? null : new Bitmap(decoded);
        }
    }

    public sealed class Bitmap
    {
        public enum CompressFormat { Jpeg, Png }

        internal readonly SKBitmap Pixels;
        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var info = new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Pixels.Resize(info, sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            using (var data = Pixels.Encode(skFormat, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        // Frees the pixels, as Android's Recycle() does.
        public void Recycle() => Pixels.Dispose();
    }
}

namespace Android.Webkit
{
    public class WebView
    {
        internal string Html;

        public WebView(Android.Content.Context context) { }

        /// <summary>
        /// Only the HTML is kept; the base URL, MIME type and encoding are ignored, and nothing is
        /// loaded or rendered, unlike Android's WebView.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Html = data;

        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) =>
            new Android.Print.PrintDocumentAdapter(this, documentName);
    }
}

namespace Android.Print
{
    public class PrintAttributes { }

    public class PrintDocumentAdapter
    {
        internal readonly Android.Webkit.WebView Source;
        internal readonly string DocumentName;
        internal PrintDocumentAdapter(Android.Webkit.WebView source, string name) { Source = source; DocumentName = name; }
    }

    public class PrintManager
    {
        static int jobs;

        // The printer is a file: each job's HTML is written to print-N.html in the Personal folder.
        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Directory.CreateDirectory(folder);
            string path;
            // Unlike Android's PrintManager, no print dialog opens and the job name and attributes
            // are not used; the HTML is written at once instead of being rendered through the
            // adapter.
            do path = Path.Combine(folder, "print-" + (++jobs) + ".html"); while (File.Exists(path));
            File.WriteAllText(path, documentAdapter.Source.Html ?? "");
            Headless.Phone.Line("[print] " + path);
        }
    }
}
