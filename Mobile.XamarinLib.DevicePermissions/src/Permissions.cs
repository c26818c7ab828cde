/*
 * Wraps the cross-platform permissions plugin: requests and checks cast library enums to plugin
 * enums by number, call the current plugin instance, and cast the results back. A single request
 * reuses the batch path.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.XamarinLib.DevicePermissions
{

    public static class Permissions
    {
        public static async Task<IDictionary<Permission, PermissionStatus>> RequestPermissions(params Permission[] permissions)
        {
            // Lazy cast by numeric value; ToArray below materializes it for the plugin call.
            var translated = permissions.Select(p => (Plugin.Permissions.Abstractions.Permission)p);

            var platformStatus = await CrossPermissions.Current.RequestPermissionsAsync(translated.ToArray());

            // Casts each plugin key and status back by number into a new dictionary.
            return platformStatus.ToDictionary(k => (Permission)k.Key, v => (PermissionStatus)v.Value);
        }

        public static async Task<PermissionStatus> RequestPermission(Permission permission)
        {
            var permissionStatuses = await RequestPermissions(new[] { permission });

            // Throws KeyNotFoundException if the plugin's result omits the requested permission.
            return permissionStatuses[permission];
        }

        public static async Task<PermissionStatus> CheckPermission(Permission permission)
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync((Plugin.Permissions.Abstractions.Permission)permission);

            return (PermissionStatus)status;
        }

        public static bool OpenAppSettings()
        {
            return Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
        }
    }
}
