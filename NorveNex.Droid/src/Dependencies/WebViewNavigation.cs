using System.Threading.Tasks;
using NorveNex.DependencyServices;
using Xamarin.Forms;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Goes back in the history of the web view that last followed a link (JavascriptWebViewClient hands it over).</summary>
    public class WebViewNavigation : IWebViewNavigation
    {
        Android.Webkit.WebView webView;

        public void SetWebView(object webView)
        {
            this.webView = webView as Android.Webkit.WebView;
        }

        public Task NavigateBack()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (webView?.CanGoBack() == true)
                    webView.GoBack();
            });
            return Task.CompletedTask;
        }
    }
}
