/*
 * Picks the glass button font size from the density class: 15 on Medium or Large screens, 10 on
 * Small or Unknown ones.
 */
using static NorveNex.UI.Utilities.FontSize.DisplayInfoUtil;

namespace NorveNex.UI.Utilities.FontSize
{
    public class GlassButtonFontSizeStrategy : IFontSizeStrategy
    {
        public double GetFontSizeForDevice()
        {
            var deviceSize = DisplayInfoUtil.GetDeviceSize();
            switch (deviceSize)
            {
                case DeviceSize.Medium:
                case DeviceSize.Large:
                    return 15;
                default:
                    return 10;
            }
        }
    }
}
