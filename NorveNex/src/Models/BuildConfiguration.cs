/*
 * Marks non-production builds in the title bar. PROD keeps the caller's title and color, while any
 * other BuildType puts its own name before the title and turns it red.
 */
using Xamarin.Forms;
using NorveNex.UI.UIStandards;

namespace NorveNex.Models
{
    public static class BuildConfiguration
    {
        public static BuildType BuildType;

        public static string BuildTitleLabelText(string defaultTitle = null)
        {
            if (BuildType == BuildType.PROD)
            {
                return defaultTitle;
            }

            // A null or blank title falls back to " NorveNex", so the build name never stands
            // alone.
            return BuildType + (string.IsNullOrWhiteSpace(defaultTitle) ? " NorveNex" : " " + defaultTitle);
        }

        public static Color BuildTitleLabelColor(Color? defaultColor = null)
        {
            if (BuildType == BuildType.PROD)
            {
                return defaultColor ?? ColorConstants.TextLightColor;
            }

            return Color.Red;
        }
    }
}
