/*
 * The app's fixed sizes, in device-independent units.
 */
namespace NorveNex.UI.UIStandards
{
    public static class DimensionConstants
    {
        // Height of the image row in a wizard explanation page (ExplanationContentArea).
        public static double? InformationImageHeight { get; } = 150;
    }
}
