/*
 * Carries changes to a parent location group: new names, description and admin email, plus
 * separate lists of locations to add and to remove.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Model.LocationGroup;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class UpdateParentLocationGroupRequest
    {
        /// <summary>
        /// Internal, so callers outside this assembly cannot set it.
        /// </summary>
        internal Guid LocationGroupID { get; set; }
        public string Name { get; set; }
        public string ReportName { get; set; }
        public string Description { get; set; }
        public string AdminEmail { get; set; }
        public List<LocationGroupLocation> LocationsToAdd { get; set; }
        public List<LocationGroupLocation> LocationsToRemove { get; set; }
    }
}
