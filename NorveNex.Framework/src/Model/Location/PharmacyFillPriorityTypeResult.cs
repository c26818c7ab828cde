/*
 * Describes one fill priority option: identifier, optional category, status, text, notification
 * and time types, and the priority time as a TimeSpan.
 */
using System;

namespace NorveNex.Framework.Model.Location
{
    public class PharmacyFillPriorityTypeResult
    {
        public Int32 PriorityTypeID { get; set; }

        public PriorityCategoryType? Category { get; set; }

        public PriorityStatusType Status { get; set; }

        public Guid SequentialID { get; set; }

        public String Text { get; set; }

        public PriorityNotificationType NotificationType { get; set; }

        public PriorityTimeType TimeType { get; set; }

        public TimeSpan PriorityTime { get; set; }
    }
}
