/*
 * Connects page JavaScript to the app. JSBridge forwards calls made to invokeAction into the
 * renderer's element. JavascriptWebViewClient runs a stored script after each page finishes
 * loading, then hides the loading screen. Each navigation request also hands the current WebView
 * to the IWebViewNavigation service.
 */
using System;
using Android.Webkit;
using NorveNex.Droid.Renderers;
using NorveNex.DependencyServices;
using Xamarin.Forms;

namespace NorveNex.Droid.Services
{
    /// <summary>
    /// Allows communication from our Javascript code to our Xamarin Forms app.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// The reference is weak, so the bridge held by the page does not keep the renderer alive;
        /// calls made after the renderer is collected do nothing.
        /// </summary>
        readonly WeakReference<JavascriptWebViewRenderer> javascriptWebViewRenderer;

        public JSBridge(JavascriptWebViewRenderer javascriptRenderer)
        {
            javascriptWebViewRenderer = new WeakReference<JavascriptWebViewRenderer>(javascriptRenderer);
        }

        /// <summary>
        /// JavascriptInterface and the exported name make this method callable from page script as
        /// invokeAction(data) on the injected object.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (javascriptWebViewRenderer != null && javascriptWebViewRenderer.TryGetTarget(out JavascriptWebViewRenderer renderer))
            {
                renderer.Element.InvokeAction(data);
            }
        }
    }

    /// <summary>
    /// Class that determines when a View has completed loading using WebViewClient
    /// </summary>
    public class JavascriptWebViewClient : WebViewClient
    {
        string _javascript;

        public JavascriptWebViewClient(string javascript) : base()
        {
            _javascript = javascript;
        }

        public async override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // The script is evaluated on every finished load, including reloads, before the
            // loading screen is hidden.
            view.EvaluateJavascript(_javascript, null);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView? view, IWebResourceRequest? request)
        {
            DependencyService.Get<IWebViewNavigation>().SetWebView(view);

            return base.ShouldOverrideUrlLoading(view, request);
        }
    }
}
