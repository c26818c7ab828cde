/*
 * Describes one scheduled run of a report: the report and saved search it uses, optional top and
 * bottom limits, a date window, frequency settings, recipients, and the previous and next
 * execution times. Apart from CreatedBy, the Guids are nullable, as are the limits and dates, so
 * absent values stay null rather than zero.
 */
using System;

namespace NorveNex.Framework.Model.Search
{
    public class ScheduledReportResult
    {
        public Guid? ScheduledReportID { get; set; }
        public Guid? SavedSearchID { get; set; }
        public string Name { get; set; }
        public int ReportID { get; set; }
        public int? TopX { get; set; }
        public int? BottomX { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public int FrequencyTypeID { get; set; }
        public int? OccursOnIndex { get; set; }
        public int? OccursEveryIndex { get; set; }
        public byte? DayOfWeekValues { get; set; }
        public string Recipients { get; set; }
        public DateTimeOffset? PreviousExecutionOn { get; set; }
        public DateTimeOffset? NextExecutionOn { get; set; }
        public bool InQueueToRun { get; set; }
        public Guid CreatedBy { get; set; }
    }
}
