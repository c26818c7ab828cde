/*
 * Shows a wizard page with explanation content and hands control back to the caller through the
 * completion callback whenever its button event fires.
 */
using System;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Refill {
    public class RefillAdditionalLocationPrepPage : BaseWizardPage {
        public RefillAdditionalLocationPrepPage (Action completion) : base ("RefillAdditionalLocationPrep", new ExplanationContentArea (), true) {
            SetButtonHeight (60, LayoutOptions.FillAndExpand);
            // The handler ignores sender and event args, so every click, from any button, invokes
            // completion.
            ButtonClicked += delegate (object sender, BaseWizardPageButtonClickEventArgs e) {
                completion ();
            };
        }
    }
}
