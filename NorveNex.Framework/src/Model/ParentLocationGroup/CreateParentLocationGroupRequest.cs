/*
 * Carries everything needed to create a parent location group: names, description, admin email,
 * initial locations, an optional central reporting access window and a connection string. The
 * request carries no group ID.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Model.LocationGroup;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class CreateParentLocationGroupRequest
    {
        public string Name { get; set; }
        public string ReportName { get; set; }
        public string Description { get; set; }
        public string AdminEmail { get; set; }
        public List<LocationGroupLocation> Locations { get; set; }
        public DateTimeOffset? CentralReportingAccessStartDate { get; set; }
        public DateTimeOffset? CentralReportingAccessEndDate { get; set; }
        public string ConnectionString { get; set; }
    }
}
