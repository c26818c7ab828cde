/*
 * Sets a parent location group's central reporting access window and connection string; the group
 * ID is internal.
 */
using System;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class UpdateParentLocationGroupConfigurationRequest
    {
        internal Guid LocationGroupID { get; set; }
        public DateTimeOffset? CentralReportingAccessStartDate { get; set; }
        public DateTimeOffset? CentralReportingAccessEndDate { get; set; }
        public string ConnectionString { get; set; }
    }
}
