/*
 * Opening hours tied to one calendar date, stored in ExceptionOn with an optional description. Day
 * is derived from that date and AppliesTo matches the date, so the inherited IsOpen checks that
 * same day and then the time of day.
 */
using NorveNex.Framework.Interface;
using System;
using System.Data;

namespace NorveNex.Framework.Model.Location
{
    public class HoursException : HoursElement, IComparable, ICloneable
    {
        public HoursException() { }

        public HoursException(IBasicHours hoursSrc, DateTime sourceDate) : base(hoursSrc)
        {
            this.ExceptionOn = sourceDate;
        }

        /// <summary>
        /// A null row leaves defaults, so ExceptionOn stays DateTime.MinValue.
        /// </summary>
        internal HoursException(DataRow hoursRow, object dataItem)
        {
            if (hoursRow != null)
            {
                this.AuthenticationLocationID = hoursRow.Field<Guid>("AuthenticationLocationID");
                this.HoursID = hoursRow.Field<Guid>("LocationHoursID");
                this.Description = hoursRow.Field<string>("Description");
                this.ExceptionOn = hoursRow.Field<DateTime>("ExceptionOn");
                this.BeginTime = hoursRow.Field<TimeSpan?>("StartTime");
                this.EndTime = hoursRow.Field<TimeSpan?>("EndTime");
            }
        }

        public object Clone()
        {
            return new HoursException()
            {
                AuthenticationLocationID = this.AuthenticationLocationID,
                HoursID = this.HoursID,
                Description = this.Description,
                ExceptionOn = this.ExceptionOn,
                BeginTime = this.BeginTime,
                EndTime = this.EndTime,
                ChangedOnUTC = this.ChangedOnUTC
            };
        }

        public override int CompareTo(object hrsObject)
        {
            if (hrsObject == null)
            {
                return 1;
            }

            // Throws InvalidCastException for arguments that are not HoursException. Ordering uses
            // the full ExceptionOn value, time included, then the begin and end times.
            var hrs = (HoursException)hrsObject;
            if (this.ExceptionOn < hrs.ExceptionOn)
            {
                return -1;
            }
            else if (this.ExceptionOn > hrs.ExceptionOn)
            {
                return 1;
            }

            return base.CompareTo(hrsObject);
        }

        public string Description { get; set; }
        public DateTime ExceptionOn { get; set; }
        /// <summary>
        /// The setter discards its value, so Day always reflects ExceptionOn and cannot drift from
        /// it.
        /// </summary>
        public override DayOfWeek Day
        {
            get
            {
                return this.ExceptionOn.DayOfWeek;
            }
            set { }
        }

        /// <summary>
        /// Compares dates only, so any time on ExceptionOn's day matches.
        /// </summary>
        public override bool AppliesTo(DateTime someTime)
        {
            return someTime.Date == this.ExceptionOn.Date;
        }
    }
}
