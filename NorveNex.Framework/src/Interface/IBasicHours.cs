/*
 * Declares an hours record: location and hours IDs, nullable begin and end times, and a UTC change
 * time.
 */
using System;

namespace NorveNex.Framework.Interface
{
    public interface IBasicHours
    {
        Guid AuthenticationLocationID { get; set; }
        Guid HoursID { get; set; }
        TimeSpan? BeginTime { get; set; }
        TimeSpan? EndTime { get; set; }
        DateTime ChangedOnUTC { get; set; }
    }
}
