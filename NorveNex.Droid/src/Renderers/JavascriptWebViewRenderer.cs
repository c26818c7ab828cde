/*
 * Hosts a native Android WebView for an EVVORIOJavascriptWebView. The WebView is created once per
 * renderer and reused when the element is replaced. The page loads on attach and again whenever
 * the element's Uri property changes.
 */
using System.ComponentModel;
using Android.Content;
using NorveNex.Droid.Renderers;
using NorveNex.Droid.Services;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EVVORIOJavascriptWebView), typeof(JavascriptWebViewRenderer))]
namespace NorveNex.Droid.Renderers
{
    /// <summary>
    /// Shows an EVVORIOJavascriptWebView: loads its Uri with its headers, and gives the page a jsBridge object and an
    /// invokeCSharpAction(data) function, which hand the page's data to the view's registered action.
    /// </summary>
    public class JavascriptWebViewRenderer : ViewRenderer<EVVORIOJavascriptWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Handed to JavascriptWebViewClient; it calls jsBridge.invokeAction, so it depends on the
        /// interface name registered below.
        /// </summary>
        const string JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        public JavascriptWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<EVVORIOJavascriptWebView> e)
        {
            base.OnElementChanged(e);

            // The replaced element is told to Cleanup before the new one is shown.
            if (e.OldElement != null)
            {
                e.OldElement.Cleanup();
            }

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var webView = new Android.Webkit.WebView(Context);
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.DomStorageEnabled = true;
                    webView.SetWebViewClient(new JavascriptWebViewClient(JavascriptFunction));
                    // The name "jsBridge" must match the one used in JavascriptFunction.
                    webView.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                    SetNativeControl(webView);
                }
                LoadUri();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == EVVORIOJavascriptWebView.UriProperty.PropertyName)
            {
                LoadUri();
            }
        }

        /// <summary>
        /// A null or empty Uri loads nothing, and HeaderDictionary goes to LoadUrl as extra request
        /// headers. Control must already exist, which OnElementChanged ensures before its first
        /// call.
        /// </summary>
        void LoadUri()
        {
            if (!string.IsNullOrEmpty(Element?.Uri))
            {
                Control.LoadUrl(Element.Uri, Element.HeaderDictionary);
            }
        }
    }
}
