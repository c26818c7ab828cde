using System.Collections.Generic;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// The full bodies of messages the sync marked as not supported for display as sent.
    /// </summary>
    public class MessageBodyForUnsupportedMessagesResponse : BaseResponse
    {
        public List<UnsupportedMessage> UnsupportedMessages { get; set; } = new List<UnsupportedMessage>();

        public class UnsupportedMessage
        {
            public string MessageID { get; set; }

            public string MessageBody { get; set; }
        }
    }
}
