/*
 * Device operating systems: IOS is 1 and Android is 2, so a zero value matches neither.
 */
namespace NorveNex.Models.Settings
{
    public enum DeviceOSType
    {
        IOS = 1,
        Android = 2,
    }
}
