using System;
using System.Runtime.CompilerServices;
using NorveNex.Annotations;

namespace NorveNex.Models.Messaging
{
    public class MessageInfo
    {
        public Guid? MessageID { get; set; }

        public Guid? SenderMessageUserID { get; set; }

    }
}
