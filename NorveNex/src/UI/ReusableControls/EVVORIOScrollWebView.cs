/*
 * A web view that runs an assigned callback whenever FinishedScrolling is called.
 */
using System.Web;
using Xamarin.Forms;
using System.Net.Http;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOScrollWebView : WebView
    {
        public delegate void HandleFinishScrolling ();
        public HandleFinishScrolling callback;

        /// <summary>
        /// Does nothing when no callback is assigned.
        /// </summary>
        public void FinishedScrolling()
        {
            if (callback != null)
            {
                callback ();
            }
        }
    }
}
