using System;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    /// <summary>
    /// First step of a refill: explains that the user picks the medications next (resources RefillPrepExplanation_*).
    /// </summary>
    public class RefillPrepExplanationPage : BaseWizardPage
    {
        public RefillPrepExplanationPage(Action completion) : base("RefillPrepExplanation", new ExplanationContentArea(), true)
        {
            SetButtonHeight(60, LayoutOptions.FillAndExpand);
            ButtonClicked += (sender, e) => completion();
        }
    }
}
