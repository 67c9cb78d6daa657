/*
 * Registered with DependencyService as the IPrintService; Print copies the Forms view's HTML into
 * a new native WebView with an asset base URL and prints it under App.AppName.
 */
using Android.Print;

using Xamarin.Forms;

using norvinex.Droid;

[assembly: Dependency(typeof(PrintService))]

namespace norvinex.Droid
{
    /// <summary>
    /// Hands the HTML that the web view holds to Android's print framework.
    /// </summary>
    public class PrintService : IPrintService
    {
        public void Print(Xamarin.Forms.WebView viewToPrint)
        {
            // The view's Source must be an HtmlWebViewSource, or this cast throws
            // InvalidCastException.
            var html = ((HtmlWebViewSource)viewToPrint.Source).Html;

            var webView = new Android.Webkit.WebView(Forms.Context);
            webView.LoadDataWithBaseURL("file:///android_asset/", html, "text/html", "UTF-8", null);

            var printManager = (PrintManager)Forms.Context.GetSystemService(Android.Content.Context.PrintService);
            printManager.Print(App.AppName, webView.CreatePrintDocumentAdapter(App.AppName), null);
        }
    }
}
