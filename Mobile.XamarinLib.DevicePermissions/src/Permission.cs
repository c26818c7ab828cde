/*
 * Device permission kinds that Permissions casts by number to and from the plugin's permission
 * enum, so each member's position sets its mapping.
 */
namespace Mobile.XamarinLib.DevicePermissions
{
    public enum Permission
    {
        Unknown = 0,
        Calendar,
        Camera,
        Contacts,
        Location,
        Microphone,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Storage,
        Speech,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary
    }
}
