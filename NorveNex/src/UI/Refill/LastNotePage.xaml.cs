/*
 * Wizard page that shows the disclaimer text for the chosen distribution method together with that
 * method's image, and runs the completion callback when its button is clicked.
 */
using NorveNex.Models.Refill;
using NorveNex.UI.Wizards;
using System;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    public class LastNotePage : BaseWizardPage
    {
        public LastNotePage(ConveyanceOptionsResponse scriptPickupOptions, RefillRequestInfo refillRequestInfo, 
            Action completion)
            : base("LastNote", new ExplanationContentArea(null,
                (RefillSettingsManager.GetDisclaimerText(scriptPickupOptions, refillRequestInfo.ChosenDistributionMethod, true), true),
                  null), true, true)
        {

            ((ExplanationContentArea)ContentArea).Image = PickupType_ImageSource.ImageSource(refillRequestInfo.ChosenDistributionMethod);
            this.SetButtonHeight(60, LayoutOptions.FillAndExpand);
            // Each click runs the completion callback; the page itself does not navigate.
            this.ButtonClicked += (a, e) => completion();
        }
    }
}
