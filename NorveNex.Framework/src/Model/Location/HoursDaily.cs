/*
 * Weekly opening hours for one day of the week at a location, built from another hours source,
 * from a database row, or as a closed placeholder. Openness checks use HoursElement.IsOpen, which
 * matches the DateTime's day of week and then its time of day. Sorting orders by Day first, Sunday
 * earliest, then by the hours comparison in HoursElement.
 */
using NorveNex.Framework.Interface;
using System;
using System.Data;

namespace NorveNex.Framework.Model.Location
{
    public class HoursDaily : HoursElement, IComparable, ICloneable
    {
        public HoursDaily() { }

        /// <summary>
        /// Day comes from the date passed, since the base copy constructor does not set it.
        /// </summary>
        public HoursDaily(IBasicHours hoursSrc, DateTime sourceDate) : base(hoursSrc)
        {
            this.Day = sourceDate.DayOfWeek;
        }

        /// <summary>
        /// A null row leaves every property at its default. DayOfTheWeek is cast directly to
        /// DayOfWeek, so 0 means Sunday.
        /// </summary>
        internal HoursDaily(DataRow hoursRow, object dataItem)
        {
            if (hoursRow != null)
            {
                this.AuthenticationLocationID = hoursRow.Field<Guid>("AuthenticationLocationID");
                this.HoursID = hoursRow.Field<Guid>("LocationHoursID");
                this.Day = (DayOfWeek)hoursRow.Field<int>("DayOfTheWeek");
                this.BeginTime = hoursRow.Field<TimeSpan?>("StartTime");
                this.EndTime = hoursRow.Field<TimeSpan?>("EndTime");
            }
        }

        public object Clone()
        {
            return new HoursDaily()
            {
                AuthenticationLocationID = this.AuthenticationLocationID,
                HoursID = this.HoursID,
                Day = this.Day,
                BeginTime = this.BeginTime,
                EndTime = this.EndTime,
                ChangedOnUTC = this.ChangedOnUTC
            };
        }

        /// <summary>
        /// The null begin and end times make IsOpen return false, because lifted comparisons with
        /// null are false.
        /// </summary>
        public static HoursDaily MakeClosedItem(DayOfWeek theDay, Guid authenticationLocationID)
        {
            return new HoursDaily()
            {
                AuthenticationLocationID = authenticationLocationID,
                HoursID = Guid.Empty,
                Day = theDay,
                BeginTime = null,
                EndTime = null,
                ChangedOnUTC = DateTime.UtcNow
            };
        }

        public bool IsTimeWithinHours(DateTime someTime)
        {
            return this.IsOpen(someTime);
        }

        public bool IsNowWithinHours()
        {
            return this.IsTimeWithinHours(DateTime.Now);
        }

        public override int CompareTo(object hrsObject)
        {
            if (hrsObject == null)
            {
                return 1;
            }

            // Throws InvalidCastException when compared with an object that is not HoursDaily.
            var hrs = (HoursDaily)hrsObject;
            if (this.Day < hrs.Day)
            {
                return -1;
            }
            else if (this.Day > hrs.Day)
            {
                return 1;
            }

            return base.CompareTo(hrsObject);
        }

        /// <summary>
        /// Compares only the begin and end times and ignores Day.
        /// </summary>
        public int CompareHours(HoursDaily hrsOther)
        {
            return base.CompareTo(hrsOther);
        }
    }
}
