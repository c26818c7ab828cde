/*
 * Transfer shapes for location hours. HoursResult bundles weekly entries, dated exceptions and an
 * integer UTC offset for one data exchange identifier. HoursExceptionResult extends
 * HoursDailyResult with a date and description, reusing its Day and time fields.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Location
{

    public class HoursDailyResult
    {
        public Guid DataExchangeIdentifier { get; set; }
        public Guid HoursID { get; set; }

        public virtual DayOfWeek Day { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        public DateTime ChangedOnUTC { get; set; }
    }

    public class HoursExceptionResult : HoursDailyResult
    {
        public DateTime ExceptionOn { get; set; }
        public string Description { get; set; }
    }

    public class HoursResult
    {
        public Guid DataExchangeIdentifier { get; set; }
        public IEnumerable<HoursDailyResult> Daily { get; set; }
        public IEnumerable<HoursExceptionResult> Exceptions { get; set; }
        public Int32 OffsetFromUTC { get; set; }
    }
}
