/*
 * Describes the sending device and screen for a message request. Every field is nullable or a
 * string, so any value left unset stays null. BuildRequestBody fills it from Xamarin.Essentials
 * display and device info, and sets DeviceType and MobileDeviceTypeID from the same
 * runtime-platform check.
 */
namespace NorveNex.Models.Messaging
{
    public class CPMSenderDeviceInformation
    {
        public double? ClientWidth { get; set; }
        public string DeviceModel { get; set; }
        public double? ScreenHeight { get; set; }
        public string IpAddress { get; set; }
        public string DeviceSystemVersion { get; set; }
        public double? ScreenScale { get; set; }
        public string DeviceName { get; set; }
        public string UserAgent { get; set; }
        public double? ScreenWidth { get; set; }
        public string DeviceSystemName { get; set; }
        public int? DeviceType { get; set; }
        public double? ClientHeight { get; set; }
        public string DeviceID { get; set; }
        public string ApplicationVersion { get; set; }
        public int? MobileDeviceTypeID { get; set; }
    }
}
