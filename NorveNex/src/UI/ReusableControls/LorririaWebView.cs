/*
 * Adds nothing to WebView, and its constructor only calls the base.
 */
using Xamarin.Forms;
namespace NorveNex.UI.ReusableControls
{
    public class LorririaWebView : WebView
    {
        public LorririaWebView() : base()
        {
        }
    }
}
