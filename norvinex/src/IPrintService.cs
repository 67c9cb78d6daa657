/*
 * Platform hook that prints the content of a Xamarin.Forms WebView.
 */
using Xamarin.Forms;

namespace norvinex
{
    public interface IPrintService
    {
        void Print(WebView viewToPrint);
    }
}
