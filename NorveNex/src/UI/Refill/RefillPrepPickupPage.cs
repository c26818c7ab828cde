using System;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    /// <summary>
    /// Step after the medications: explains that the user chooses how to get them next (resources RefillPrepPickup_*).
    /// </summary>
    public class RefillPrepPickupPage : BaseWizardPage
    {
        public RefillPrepPickupPage(Action completion) : base("RefillPrepPickup", new ExplanationContentArea(), true)
        {
            SetButtonHeight(60, LayoutOptions.FillAndExpand);
            ButtonClicked += (sender, e) => completion();
        }
    }
}
