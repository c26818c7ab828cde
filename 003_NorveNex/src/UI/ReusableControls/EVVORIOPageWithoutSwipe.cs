using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.UIStandards;
using NorveNex.Models.Insurance.SmartCards;


namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOPageWithoutSwipe : EVVORIOThemedContentPage
    {
        public EVVORIOPageWithoutSwipe()
        {

        }
    }
}
