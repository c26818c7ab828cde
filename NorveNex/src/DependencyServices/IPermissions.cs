/*
 * Contract exposing a PermissionStatus for each of five areas and requesting one or several
 * DevicePermission values. The single request returns a nullable bool, so it can report null as
 * well as true or false, and accepts an optional provisional flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.XamarinLib.DevicePermissions;
using NorveNex.Models.Permissions;

namespace NorveNex.DependencyServices
{
    public interface IPermissions
    {
        PermissionStatus NotificationStatus { get; }
        PermissionStatus CameraStatus { get; }
        PermissionStatus PhotoStatus { get; }
        PermissionStatus ContactsStatus { get; }
        PermissionStatus StorageStatus { get; }
        Task<bool?> RequestPermission(DevicePermission permission, bool provisional = false);
        Task<bool> RequestPermissions(List<DevicePermission> permissions);
        void OpenSettings();
    }
}
