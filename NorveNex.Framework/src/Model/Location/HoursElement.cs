/*
 * Base for opening-hours entries. IsOpen first asks the overridable AppliesTo whether a DateTime
 * falls on this entry, then tests the time of day against both ends inclusively. AppliesTo matches
 * a weekday here and a calendar date in HoursException.
 */
using NorveNex.Framework.Interface;
using System;

namespace NorveNex.Framework.Model.Location
{
    public abstract class HoursElement : IComparable, IBasicHours
    {
        public Guid AuthenticationLocationID { get; set; }
        public Guid HoursID { get; set; }

        public virtual DayOfWeek Day { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        public DateTime ChangedOnUTC { get; set; }

        internal LocationHoursType HoursType { get; set; }

        public HoursElement(){}
        /// <summary>
        /// Day is not copied; derived types set it or derive it.
        /// </summary>
        public HoursElement(IBasicHours hrsSource)
        {
            this.AuthenticationLocationID = hrsSource.AuthenticationLocationID;
            this.HoursID = hrsSource.HoursID;
            this.BeginTime = hrsSource.BeginTime;
            this.EndTime = hrsSource.EndTime;
            this.ChangedOnUTC = hrsSource.ChangedOnUTC;
        }

        /// <summary>
        /// Orders by begin time, then end time, and identical times compare equal. A missing begin
        /// on this instance sorts it first; otherwise a missing begin on the other sorts this after
        /// it. Example: 08:00-17:00 against 09:00-12:00 returns -1.
        /// </summary>
        public virtual int CompareTo(object hrsObject)
        {

            if (hrsObject == null)
            {
                return 1;
            }

            var hrs = (HoursElement)hrsObject;
            if (this.BeginTime == hrs.BeginTime && this.EndTime == hrs.EndTime)
            {
                return 0;
            }
            else if (!this.BeginTime.HasValue || (this.BeginTime < hrs.BeginTime))
            {
                return -1;
            }
            else if (!hrs.BeginTime.HasValue || (this.BeginTime > hrs.BeginTime))
            {
                return 1;
            }
            else if (!this.EndTime.HasValue || (this.EndTime < hrs.EndTime))
            {
                return -1;
            }
            else if (!hrs.EndTime.HasValue || (this.EndTime > hrs.EndTime))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public virtual int CompareByDayOfWeek(object hrsObject)
        {
            if (hrsObject == null)
            {
                return 1;
            }

            var hrs = (HoursElement)hrsObject;
            if (this.Day < hrs.Day)
            {
                return -1;
            }
            else if (this.Day > hrs.Day)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Matches on weekday only, so any date with the same DayOfWeek applies.
        /// </summary>
        public virtual bool AppliesTo(DateTime checkTime)
        {
            return checkTime.DayOfWeek == this.Day;
        }

        public virtual bool IsOpen(DateTime someTime)
        {

            if (this.AppliesTo(someTime))
            {
                // If either time is null, the lifted comparison is false and the entry reads as
                // closed. Example: 09:00-17:00 includes 17:00 exactly.
                return someTime.TimeOfDay >= this.BeginTime && someTime.TimeOfDay <= this.EndTime;
            }
            return false;
        }
    }
}
