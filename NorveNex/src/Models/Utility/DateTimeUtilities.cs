/*
 * Turns a timestamp into a short label: the time for today, Yesterday, a weekday name within seven
 * days, month and day within a year, and otherwise month, day and year.
 */
using System;

namespace NorveNex.Models.Utility
{
    public class DateTimeUtilities
    {
        public static string GetShortRelativeDescription(DateTimeOffset date)
        {
            // These are elapsed days, not calendar days, and a future date gives a negative count
            // that lands in the weekday case.
            var daysBetween = DateTimeOffset.Now.Subtract(date).TotalDays;

            if (date.Date == DateTime.Today)
                return date.DateTime.ToShortTimeString();
            else if (DateTime.Today - date.Date == TimeSpan.FromDays(1))
                return "Yesterday";
            else if (daysBetween < 7)
                return date.ToString("dddd");
            else if (daysBetween < 365)
                return date.ToString("MMM. dd");
            else
                return date.ToString("MMM. dd, yyyy");
        }
    }
}
