using System;
using NorveNex.Models.Headers;
using NorveNex.UI.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    /// <summary>
    /// The in-app browser for a link: a message's link or a medication's video. A patient-portal page (the
    /// consolidated view of a message's files) is loaded with the portal headers; any other address plainly.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NorveNexWebViewer : EVVORIOThemedContentPage
    {
        public NorveNexWebViewer(string url)
        {
            InitializeComponent();

            WebView webView = url != null && !string.IsNullOrEmpty(PatientPortal.BaseUrl) && url.StartsWith(PatientPortal.BaseUrl, StringComparison.OrdinalIgnoreCase)
                ? new EVVORIOConsolidatedWebView()
                : new WebView();
            webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            webView.VerticalOptions = LayoutOptions.FillAndExpand;
            webView.Source = url;
            webViewHolder.Content = webView;
        }
    }
}
