/*
 * Web view that hands the ConsolidatedViewHeaders header set to its custom-headers base class
 * before loading its XAML.
 */
using NorveNex.UI.ReusableControls;
using NorveNex.Models.Headers;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Messaging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOConsolidatedWebView : EVVORIOCustomHeadersWebView
    {
        public EVVORIOConsolidatedWebView()
        : base(new ConsolidatedViewHeaders().Headers)
        {
            InitializeComponent();
        }
    }
}
