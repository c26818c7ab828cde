/*
 * Stores one location's opening hours in Realm under its DataExchangeIdentifier, as weekday
 * entries plus date-specific exceptions. The backend constructor copies a HoursCollectionResponse
 * and re-stamps every begin and end time with the location's UTC offset. CheckIfOpen reports
 * through callbacks: an exception dated today decides first, otherwise one of today's weekday
 * entries is chosen and asked whether it is open, and onError covers both failure and the case of
 * no usable entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.ServiceRequests.Locations;
using Realms;
using Serilog;

namespace NorveNex.Models.Locations
{
    public class QuantitativeLocationHours : RealmObject
    {
        [PrimaryKey]
        public string DataExchangeIdentifier { get; set; }
        public IList<HoursElement> Daily { get; }
        public IList<HoursException> Exceptions { get; }
        /// <summary>
        /// An offset in whole or fractional hours, as used with TimeSpan.FromHours; when null,
        /// times are kept exactly as received.
        /// </summary>
        public int? OffsetFromUTC { get; set; }
        public DateTimeOffset LastUpdated { get; set; }

        public bool HasDailyHours => Daily != null && Daily.Any();
        public bool HasHoursExceptions => Exceptions != null && Exceptions.Any();

        public void CheckIfOpen(Action<bool> onSuccess, Action onError)
        {
            try
            {
                // Check Local Exceptions hours
                foreach (HoursException holidays in Exceptions)
                {
                    // Compares today's local date with each exception's date; null entries never
                    // match, and the first exception dated today decides the result.
                    if (DateTimeOffset.Now.Date.Equals(holidays?.ExceptionOn.Date))
                    {
                        onSuccess(holidays.IsOpenNow());
                        return;
                    }
                }

                // Or Check Daily Hours
                var dailyHours = Daily.Where(d => d.Day == DateTime.Now.DayOfWeek)?.ToList();

                // Entries are sorted by end time, and entries with no end time sort first as
                // MinValue.
                dailyHours = dailyHours.OrderBy(e => e.EndTime ?? DateTimeOffset.MinValue)?.ToList();

                HoursElement currentHours = null;

                foreach (var hour in dailyHours)
                {
                    // The first entry with no end time, an end time not yet passed, or the last
                    // position is chosen. For example, at 14:00 with entries ending at 12:00 and
                    // 18:00, the 18:00 entry wins. Because the last entry is always a fallback,
                    // any non-empty day yields an entry.
                    if (hour.EndTime == null || DateTimeOffset.UtcNow <= hour.EndTime || dailyHours.IndexOf(hour) == dailyHours.Count() - 1)
                    {
                        currentHours = hour;
                        break;
                    }
                }

                if (currentHours != null)
                {
                    onSuccess(currentHours.IsOpenNow());
                }
                else
                {
                    // Reached only when today has no weekday entries, which is reported as an
                    // error rather than as closed.
                    onError();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as null Exceptions or Daily lists, is logged with context
                // and turned into onError.
                reportIsOpenError(ex);
                onError();
            }
        }

        private void reportIsOpenError(Exception ex)
        {
            var details = "";

            if (Daily != null)
            {
                foreach (var day in Daily)
                {
                    details += day.Day.ToString() + " begin: "+ day.BeginTime.ToString() + " end: "+ day.EndTime.ToString() + " , ";
                }
            }

            var errorDetails = new { dow = DateTime.Now.DayOfWeek.ToString(), dataExchangeIdentifier=DataExchangeIdentifier, utcNow=DateTime.UtcNow.ToString(), details};
            // The @ prefix makes Serilog log the anonymous object's properties as structured data.
            Log.Error(ex, "QuantitativeLocationHours IsOpen Exception: {@Details}", errorDetails);
        }

        public static QuantitativeLocationHours GetHoursForLocation(string dei)
        {
            return RealmManager.Find<QuantitativeLocationHours>(dei);
        }

        #region Backend
        /// <summary>
        /// Parameterless constructor that Realm requires to create stored objects.
        /// </summary>
        public QuantitativeLocationHours()
        { }

        public QuantitativeLocationHours(HoursCollectionResponse hours)
        {
            DataExchangeIdentifier = hours.DataExchangeIdentifier.ToString();
            OffsetFromUTC = hours.OffsetFromUTC;
            Daily = new List<HoursElement>(hours.Daily);
            // Both response lists are copied into new lists, so null lists in the response make
            // this constructor throw.
            Exceptions = new List<HoursException>(hours.Exceptions);
            LastUpdated = DateTimeOffset.Now;
            foreach (var day in Daily)
            {
                if (OffsetFromUTC.HasValue)
                {
                    if (day.BeginTime.HasValue)
                        day.BeginTime = new DateTimeOffset(day.BeginTime.Value.DateTime, TimeSpan.FromHours((double)OffsetFromUTC));
                    if (day.EndTime.HasValue)
                        day.EndTime = new DateTimeOffset(day.EndTime.Value.DateTime, TimeSpan.FromHours((double)OffsetFromUTC));
                }
            }
            foreach (var ex in Exceptions)
            {
                if (OffsetFromUTC.HasValue)
                {
                    if (ex.BeginTime.HasValue)
                        ex.BeginTime = new DateTimeOffset(ex.BeginTime.Value.DateTime, TimeSpan.FromHours((double)OffsetFromUTC));
                    if (ex.EndTime.HasValue)
                        ex.EndTime = new DateTimeOffset(ex.EndTime.Value.DateTime, TimeSpan.FromHours((double)OffsetFromUTC));
                }
            }
        }


        #endregion
    }
}
