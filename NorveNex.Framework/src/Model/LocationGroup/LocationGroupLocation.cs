/*
 * Links a data exchange identifier to an authentication location identifier within a location
 * group.
 */
using System;

namespace NorveNex.Framework.Model.LocationGroup
{
    public class LocationGroupLocation
    {
        public Guid DataExchangeIdentifier { get; set; }

        public Guid AuthenticationLocationID { get; set; }
    }
}
