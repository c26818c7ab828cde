/*
 * Sorts the screen into size classes from the density stored by SetMainDisplayInfo, which has to
 * run first: 3 or more is Large, from 2 up to 3 is Medium, and below 2 is Small.
 */
using Xamarin.Essentials;

namespace NorveNex.UI.Utilities.FontSize
{
    public static class DisplayInfoUtil
    {
        public enum DeviceSize
        {
            Small,
            Medium,
            Large,
            Unknown
        }

        private static DisplayInfo DisplayInfo { get; set; }

        public static DeviceSize GetDeviceSize()
        {
            var displayInfo = DisplayInfo;
            var density = displayInfo.Density;

            if (density >= 3.0d) return DeviceSize.Large;  // xxhdpi
            if (density >= 2.0d) return DeviceSize.Medium; // xhdpi
            // Only a NaN density fails both comparisons and yields Unknown.
            return density < 2.0d ? DeviceSize.Small : DeviceSize.Unknown;
            // < xhdpi, but not nesessary to distinguish further
        }

        public static void SetMainDisplayInfo(DisplayInfo mainDisplayInfo)
        {
            DisplayInfo = mainDisplayInfo;
        }
    }
}
