using System;
using Realms;


namespace NorveNex.Models.Locations
{
    [Preserve(AllMembers = true)]
    public class HoursException : RealmObject
    {

        #region Public Properties

        [Preserve]
        public string DataExchangeIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the hours identifier.
        /// </summary>
        [Preserve]
        public string HoursID { get; set; }
        /// <summary>
        /// Gets or sets the exception date.
        /// </summary>
        [Preserve]
        public DateTimeOffset ExceptionOn { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [Preserve]
        public string Description { get; set; }

		[Ignored]
		public DayOfWeek Day
		{
			get { return (DayOfWeek)DayValue;  }
			set { DayValue = (int)value; }
		}
		[Preserve]
		private int DayValue { get; set; }
        /// <summary>
        /// Gets or sets the begin time.
        /// </summary>
        [Preserve]
        public DateTimeOffset? BeginTime { get; set; }
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        [Preserve]
        public DateTimeOffset? EndTime { get; set; }

        [Preserve]
        public DateTimeOffset ChangedOnUTC { get; set; }


        public bool IsOpenNow()
        {
            if (!BeginTime.HasValue)
                return false;
            if (!EndTime.HasValue)
                return true;
            var now = DateTime.Now;
            //construct the start time out of today's date and the start time of hoursexception
            var todayHoursStarting = new DateTime(now.Year, now.Month, now.Day, BeginTime.Value.ToLocalTime().Hour, BeginTime.Value.ToLocalTime().Minute, BeginTime.Value.ToLocalTime().Second);
            //construct the end time out of today's date and the end time of hoursexception
            var todayHoursEndTime = todayHoursStarting.Add(EndTime.Value.Subtract(BeginTime.Value)); 
            return now >= todayHoursStarting && now <= todayHoursEndTime;
        }

        #endregion
    }
}
