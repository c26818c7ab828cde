/*
 * Holds one location permission, identified by a nullable Guid, a nullable integer, or both. The
 * two-argument constructor only assigns them, and either one may be null.
 */
using System;

namespace NorveNex.Framework.Model.Account
{
    public class LocationPermission
    {
        public LocationPermission() { }
        public LocationPermission(Nullable<Guid> permissionGuid, Nullable<int> permissionInt)
        {
            this.PermissionGuid = permissionGuid;
            this.PermissionInt = permissionInt;
        }

        public Nullable<Guid> PermissionGuid { get; set; }

        public Nullable<int> PermissionInt { get; set; }
    }
}
