/*
 * Contract for choosing a font size suited to the device.
 */
namespace NorveNex.UI.Utilities.FontSize
{
    public interface IFontSizeStrategy
    {
        double GetFontSizeForDevice();
    }
}
