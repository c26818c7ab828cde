/*
 * Renders LorririaWebView with a native WebView that has JavaScript, zoom and fading scrollbars
 * enabled, and loads the element's URL source directly. The Context passed to the constructor is
 * kept so a WebView can be created if the base class did not supply one.
 */
using Android.Content;
using Android.Webkit;
using NorveNex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(NorveNex.UI.ReusableControls.LorririaWebView), typeof(LorririaWebViewRenderer))]
namespace NorveNex.Droid.Renderers
{
    public class LorririaWebViewRenderer : WebViewRenderer
    {
        Context _localContext;

        public LorririaWebViewRenderer(Context context) : base(context)
        {
            _localContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            var webView = Control;

            if (Control == null)
            {
                webView = new WebView(_localContext);
                SetNativeControl(webView);
            }
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetSupportZoom(true);
            webView.ScrollbarFadingEnabled = true;

            // Only URL sources are loaded here; other source kinds are not loaded by this method.
            if (Element?.Source is UrlWebViewSource urlWebViewSource)
            {
                webView.LoadUrl(urlWebViewSource.Url);
            }
        }
    }
}
