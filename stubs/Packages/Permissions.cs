// Stand-in for Plugin.Permissions: the app asks CrossPermissions.Current; by default PermissionsImplementation keeps each permission's status and lets the device answer requests through RequestHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    // Values line up with Mobile.XamarinLib.DevicePermissions, which casts between the two.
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

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        /// <summary>What the app asks; the device may put its own implementation in place.</summary>
        public static IPermissions Current { get; set; } = PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The device's prompt: answers a request for a permission that is not granted yet. Grants by default.</summary>
        public Func<Permission, Task<PermissionStatus>> RequestHandler { get; set; } = permission => Task.FromResult(PermissionStatus.Granted);

        /// <summary>Shows the app's page of the system settings and tells whether it could; unset, there is none and OpenAppSettings returns false.</summary>
        public Func<bool> SettingsHandler { get; set; }

        /// <summary>Unknown until the permission is requested.</summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (statuses)
                return Task.FromResult(statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        /// <summary>Asks RequestHandler for each permission not granted yet, one after another, and keeps its answer.</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions.Distinct())
            {
                var status = await CheckPermissionStatusAsync(permission);
                if (status != PermissionStatus.Granted)
                {
                    status = await RequestHandler(permission);
                    lock (statuses)
                        statuses[permission] = status;
                }
                result[permission] = status;
            }
            return result;
        }

        public bool OpenAppSettings()
        {
            return SettingsHandler?.Invoke() ?? false;
        }

        /// <summary>Android hands the system's answers to requests here; RequestHandler answers this implementation's requests, so none is waiting for them.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
