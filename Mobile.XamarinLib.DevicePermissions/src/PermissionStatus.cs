/*
 * Permission results, cast by number from the plugin's status enum, so member order decides which
 * status each value means.
 */
namespace Mobile.XamarinLib.DevicePermissions
{
	public enum PermissionStatus
	{
		Denied,
		Disabled,
		Granted,
		Restricted,
		Unknown
	}
}
