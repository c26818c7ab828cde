using System;
using System.Runtime.CompilerServices;
using NorveNex.Annotations;

namespace NorveNex.Models.Messaging
{
    public class EmployeeInfo
    {
        public Guid? DataExchangeIdentifier { get; set; }

        public Guid? EmployeeID { get; set; }

        public string ChangedOn { get; set; }
    }
}
