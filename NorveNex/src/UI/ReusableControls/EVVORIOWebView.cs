using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    /// <summary>
    /// A web view for the app's local viewers (the PDF attachment viewer): its platform renderer lets it read local
    /// files and run scripts.
    /// </summary>
    public class EVVORIOWebView : WebView
    {
    }
}
