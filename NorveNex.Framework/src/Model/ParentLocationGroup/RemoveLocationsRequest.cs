/*
 * Lists the locations to remove from a parent location group.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Model.LocationGroup;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class RemoveLocationsRequest
    {
        /// <summary>
        /// Internal, so callers outside this assembly cannot set it.
        /// </summary>
        internal Guid LocationGroupID { get; set; }
        public List<LocationGroupLocation> Locations { get; set; }
    }
}
