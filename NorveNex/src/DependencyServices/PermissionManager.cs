/*
 * Static entry points that forward permission requests and status reads to the platform's
 * IPermissions implementation. That implementation is looked up through DependencyService on every
 * access and is not cached.
 */
using NorveNex.UI.Messaging;
using System;
using System.Threading.Tasks;
using Mobile.XamarinLib.DevicePermissions;
using NorveNex.Models.Permissions;
using Xamarin.Forms;

namespace NorveNex.DependencyServices
{
    public class PermissionManager
    {

        private static IPermissions permission => DependencyService.Get<IPermissions>();

        public static async Task<bool> RequestNotificationPermission()
        {
            // Only a result equal to true counts as granted; any other result gives false.
            return await permission.RequestPermission(DevicePermission.Notifications) == true;
        }

        public static Task<PermissionStatus> GetNotificationStatus()
        {
            // The status is read synchronously and wrapped in a completed task.
            return Task.FromResult(permission.NotificationStatus);
        }

        public static PermissionStatus CameraStatus
        {
            get {
                return permission.CameraStatus;
            }
        }

        public static PermissionStatus PhotoStatus
        {
            get
            {
                return permission.PhotoStatus;
            }
        }

        public static PermissionStatus ContactsStatus
        {
            get
            {
                return permission.ContactsStatus;
            }
        }
    }
}
