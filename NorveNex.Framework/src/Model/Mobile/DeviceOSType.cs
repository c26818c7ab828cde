using NorveNex.Framework.Attributes;

namespace NorveNex.Framework.Model.Mobile
{
    /// <summary>
    /// Represents a digest of the OS types that compose the device OSType
    /// </summary>
    public enum DeviceOSType
    {
        IOS = 1,
        Android = 2,
    }
}
