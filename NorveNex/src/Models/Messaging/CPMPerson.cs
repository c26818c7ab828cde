/*
 * Carries a person's display name and identifiers inside a message request.
 */
using System;

namespace NorveNex.Models.Messaging
{
    public class CPMPerson
    {
        public string DisplayName { get; set; }
        public Guid? DataExchangeIdentifierID { get; set; }
        public string PioneerRecordID { get; set; }
    }
}
