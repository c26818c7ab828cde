/*
 * Lists the permission identifiers a user holds at one location, keyed by the location's
 * authentication ID and data exchange identifier; LoginDetails carries a list of these.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;
using NorveNex.Framework;
using NorveNex.Models.Extensions;
using NorveNex.Models.ServiceRequests.Security;

namespace NorveNex.Models.Registration
{
    public class LocationPermissions
    {
        public Guid AuthenticationLocationID { get; set; }


        public Guid DataExchangeIdentifier { get; set; }


        public List<Guid> Permsissions { get; set; }


    }
}
