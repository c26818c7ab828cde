namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// The device type a message is sent from, numbered as in DeviceInformation (1 Android, 3 iOS).
    /// </summary>
    public enum DeviceTypeEnum
    {
        Android = 1,
        Apple = 3
    }
}
