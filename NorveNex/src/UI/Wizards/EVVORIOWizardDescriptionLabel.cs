/*
 * A Forms9Patch label whose constructor applies the evvorioWizardDescriptionLabelStyle resource;
 * the cast throws if that entry is not a Style.
 */
using Forms9Patch;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using FFImageLoading.Forms;

namespace NorveNex.UI.Wizards
{
    public class EVVORIOWizardDescriptionLabel : Forms9Patch.Label
    {
        public static double EVVORIOMinFontSize = 14;

        public EVVORIOWizardDescriptionLabel() : base()
        {
            Style = (Xamarin.Forms.Style)Application.Current.Resources["evvorioWizardDescriptionLabelStyle"];
        }
    }
}
