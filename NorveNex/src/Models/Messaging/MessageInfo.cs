/*
 * Pairs an optional message ID with an optional sender message user ID.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorveNex.Models.Messaging
{
    public class MessageInfo
    {
        public Guid? MessageID { get; set; }

        public Guid? SenderMessageUserID { get; set; }

    }
}
