/*
 * Extends BaseResponse with the result of a message sync: messages to add or update, messages to
 * delete, the next comparison filter date and a most-recent-count setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
    public class SyncMessagesResponse : BaseResponse
    {
        public IList<Message> MessagesToAddUpdate { get; set; }
        public IList<Message> MessagesToDelete { get; set; }
        public DateTimeOffset? NextComparisonFilterDate { get; set; }
        public int? XMostRecentMessagesSetting { get; set; }
    }
}
