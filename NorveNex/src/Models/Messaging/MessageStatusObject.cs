using Realms;
using System;

namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// Object for mapping message status dates. 
    /// </summary>
    [Preserve(AllMembers = true, Conditional = false)]
    public class MessageStatusObject : RealmObject
    {
        /// <summary>
        /// Unique identifier of the message.
        /// </summary>     
        [Ignored]
        public Guid MessageID
        {
            get
            {
                return _messageID ?? (_messageID = System.Guid.Parse(MessageIDString)).Value;
            }
            set
            {
                MessageIDString = value.ToString();
                _messageID = value;
            }
        }

        /// <summary>
        /// Unique identifier of the message.
        /// </summary>        
        [Preserve]
        private string MessageIDString { get; set; }

        /// <summary>
        /// Status date of the message
        /// </summary>
        [Preserve]
        public DateTimeOffset? StatusDate { get; set; }

        [Ignored] private Guid? _messageID { get; set; }
    }
}
