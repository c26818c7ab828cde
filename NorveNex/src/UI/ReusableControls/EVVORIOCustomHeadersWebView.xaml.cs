/*
 * WebView that carries a dictionary of header names and values, set once at construction.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOCustomHeadersWebView : WebView
    {
        public Dictionary<string, string> HeaderDictionary;
        public EVVORIOCustomHeadersWebView(Dictionary<string, string> headerDictionary)
        {
            // The reference is stored, so later changes to the caller's dictionary show here too.
            HeaderDictionary = headerDictionary;
            InitializeComponent();
        }
    }
}
