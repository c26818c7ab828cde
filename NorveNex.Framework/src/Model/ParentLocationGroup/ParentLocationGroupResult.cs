/*
 * Returns a parent location group with its names, description, admin email, member locations and
 * an optional central reporting access window; either end of the window may be null.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Model.LocationGroup;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class ParentLocationGroupResult
    {
        public Guid LocationGroupID { get; set; }
        public string Name { get; set; }
        public string ReportName { get; set; }
        public string Description { get; set; }
        public string AdminEmail { get; set; }
        public List<LocationGroupLocation> Locations { get; set; }
        public DateTimeOffset? CentralReportingAccessStartDate { get; set; }
        public DateTimeOffset? CentralReportingAccessEndDate { get; set; }

    }
}
