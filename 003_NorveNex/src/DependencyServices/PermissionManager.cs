using NorveNex.UI.Messaging;
using System;
using System.Threading.Tasks;
using Mobile.XamarinLib.DevicePermissions;
using Xamarin.Forms;

namespace NorveNex.DependencyServices
{
    public class PermissionManager
    {

        private static IPermissions permission => DependencyService.Get<IPermissions>();

        public static async Task<bool> RequestNotificationPermission()
        {
            return await permission.RequestNotificationPermission();
        }

        public static async Task<PermissionStatus> GetNotificationStatus()
        {
            return await permission.GetNotificationStatus();
        }

        public static PermissionStatus LocationStatus
        {
            get
            {
                return StatusFromCode(permission.LocationStatus);
            }
        }

        public static PermissionStatus CameraStatus
        {
            get {
                return StatusFromCode(permission.CameraStatus);
            }
        }

        public static PermissionStatus PhotoStatus
        {
            get
            {
                return StatusFromCode(permission.PhotoStatus);
            }
        }

        public static PermissionStatus ContactsStatus
        {
            get
            {
                return StatusFromCode(permission.ContactsStatus);
            }
        }

        private static PermissionStatus StatusFromCode(int statusCode)
        {
            switch (statusCode)
            {
                case 0:
                    return PermissionStatus.Prompt;
                case 2:
                    return PermissionStatus.Granted;
            }

            return PermissionStatus.Denied;
        }
    }
}
