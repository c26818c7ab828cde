/*
 * Names the device permissions that can be requested. Gallery is an alias with the same value as
 * Photos, 7.
 */
namespace NorveNex.Models.Permissions
{
    public enum DevicePermission
    {
        Camera = 2,
        Contacts = 3,
        Photos = 7,
        Gallery = Photos,
        Storage = 11,
        Notifications = 16
    }
}
