/*
 * Update availability details, either filled from a DataRow or set directly.
 */
using System;
using System.Data;

namespace NorveNex.Framework.Model.Mobile
{
    public class VersionCheckResult
    {
        public VersionCheckResult() {}
        public VersionCheckResult(DataRow row)
        {
            this.HtmlBody = row.Field<string>("HtmlBody");
            // These integer flags become true only when the column equals 1. Null or any other
            // value gives false, so they are never null after this constructor.
            this.IgnoreAllowed = row.Field<int?>("IgnoreAllowed") == 1;
            this.IsVersionAvailable = row.Field<int?>("IsVersionAvailable") == 1;
            this.AvailableVersionNumber = row.Field<string>("VersionNumberAvailable");
            this.LatestVersionID = row.Field<Guid?>("LatestVersionID");
            this.AppStoreUrl = row.Field<string>("AppStoreUrl");
            this.EstimatedHeight = row.Field<int?>("Height");
            // Field<DateTime> throws InvalidCastException if the Date column is DBNull, so Date
            // always has a value here.
            this.Date = new Nullable<DateTime>(row.Field<DateTime>("Date"));
        }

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
