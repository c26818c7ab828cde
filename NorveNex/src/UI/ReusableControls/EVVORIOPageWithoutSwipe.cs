/*
 * Declares an EVVORIOThemedContentPage subtype that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.UIStandards;


namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOPageWithoutSwipe : EVVORIOThemedContentPage
    {
        public EVVORIOPageWithoutSwipe()
        {

        }
    }
}
