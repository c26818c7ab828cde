/*
 * Holds the values of a version check reply; every value-type property is nullable, so an unset
 * one reads as null rather than false or zero.
 */
using System;

namespace NorveNex.ServiceRequests.Settings
{
    public class VersionCheckResult
    {
        public string HtmlBody { get; set; }
        public bool? IgnoreAllowed { get; set; }
        public bool? IsVersionAvailable { get; set; }
        public string AvailableVersionNumber { get; set; }
        public Guid? LatestVersionID { get; set; }
        public string AppStoreUrl { get; set; }
        public int? EstimatedHeight { get; set; }
        public DateTime? Date { get; set; }
    }
}
