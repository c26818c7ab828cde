/*
 * Groups the location permissions that apply to one data exchange identifier, the shape
 * UserResult.Locations lists.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Account
{
    public class LocationPermissionsResult
    {
        public Guid DataExchangeIdentifier { get; set; }

        public IEnumerable<LocationPermission> Permissions { get; set; }
    }
}
