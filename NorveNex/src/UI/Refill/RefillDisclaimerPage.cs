/*
 * Builds a wizard page whose text comes from RefillSettingsManager, based on the pickup options
 * and distribution method, and puts the location's image in place of the usual explanation image.
 * Pressing the wizard button runs the action given to the constructor.
 */
using System;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    public class RefillDisclaimerPage : BaseWizardPage
    {
        public RefillDisclaimerPage(NorveNex.Models.Locations.Location location, NorveNex.Framework.Model.Refill.PickupType distributionMethod, NorveNex.Models.Refill.ConveyanceOptionsResponse pickUpOptions, Action action) : base("RefillDisclaimerPage", new ExplanationContentArea(null, (RefillSettingsManager.GetDisclaimerText(pickUpOptions, distributionMethod, false), true), (Style)Application.Current.Resources["evvorioWizardDisclaimerLabelStyle"]), true, true)
        {
            // Set up the content area
            var contentArea = ContentArea as ExplanationContentArea;
            // Both image sources are cleared so that only the location image appears.
            contentArea.explanationImage.ImageSource = null;
            contentArea.explanationImage.BackgroundImageSource = null;

            // Location image
            var locationImageView = new EVVORIOLocationImageView();
            locationImageView.LoadLocationImage(location);

            // Inserting at index 0 puts the location image first among outerGrid's children, and
            // the Auto row height sizes that row to the image.
            contentArea.outerGrid.Children.Insert(0, locationImageView);
            contentArea.imageRowDefinition.Height = GridLength.Auto;

            contentArea.ECALabel.FontSize = 20;
            SetButtonHeight(60, LayoutOptions.FillAndExpand);

            ButtonClicked += (s, e) =>
            {
                // Runs on every click.
                action.Invoke(); // take the action
            };
        }
    }
}
