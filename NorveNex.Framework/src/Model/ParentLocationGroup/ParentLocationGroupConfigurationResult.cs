/*
 * Returns a group's central reporting access window; ConnectionString is internal, so code outside
 * this assembly cannot read it.
 */
using System;

namespace NorveNex.Framework.Model.ParentLocationGroup
{
    public class ParentLocationGroupConfigurationResult
    {
        public Guid LocationGroupID { get; set; }
        public DateTimeOffset? CentralReportingAccessStartDate { get; set; }
        public DateTimeOffset? CentralReportingAccessEndDate { get; set; }
        internal string ConnectionString { get; set; }
    }
}
