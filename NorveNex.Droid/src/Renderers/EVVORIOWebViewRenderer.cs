/*
 * Configures the native Android WebView behind EVVORIOWebView. JavaScript and DOM storage are
 * turned on. File access is allowed, but pages loaded from file URLs cannot read other files or
 * other origins.
 */
using Android.Content;
using Android.Webkit;
using NorveNex.Droid.Renderers;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EVVORIOWebView), typeof(EVVORIOWebViewRenderer))]
namespace NorveNex.Droid.Renderers
{
    public class EVVORIOWebViewRenderer : WebViewRenderer
    {
        public EVVORIOWebViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Settings are applied only when a new element is attached.
            if (e.NewElement != null)
            {
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
            }
        }
    }
}
