using Realms;
using System;

namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// Object for mapping message status codes. 
    /// </summary>
    [Preserve(AllMembers = true, Conditional = false)]    
    public class StatusHistory : RealmObject
    {
        /// <summary>
        /// Unique identifier of the status
        /// </summary>   
        [Ignored]
        public Guid StatusHistoryID
        {
            get
            {
                return _statusHistoryID ?? (_statusHistoryID = System.Guid.Parse(StatusHistoryIDString)).Value;
            }
            set
            {
                StatusHistoryIDString = value.ToString();
                _statusHistoryID = value;
            }
        }

        /// <summary>
        /// Unique identifier of the status
        /// </summary>
        [Preserve]        
        private string StatusHistoryIDString { get; set; }

        /// <summary>
        /// Accepted value for the message status
        /// </summary>
        [Ignored]
        public StatusType? StatusType
        {
            get
            {
                if (StatusTypeValue is null)
                    return null;

                return (StatusType)StatusTypeValue;
            }
            set
            {
                StatusTypeValue = value is null ? (int?)null : (int)value;
            }
        }
        /// <summary>
        /// Accepted value for the message status
        /// </summary>
        [Preserve]
        private int? StatusTypeValue { get; set; }

        /// <summary>
        /// Date the message status was changed
        /// </summary>
        [Preserve]
        public DateTimeOffset? StatusChangedOn { get; set; }

        [Ignored] private Guid? _statusHistoryID { get; set; }
    }
}
