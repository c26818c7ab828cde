/*
 * Holds an employee's optional identifiers and a change time kept as a string.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorveNex.Models.Messaging
{
    public class EmployeeInfo
    {
        public Guid? DataExchangeIdentifier { get; set; }

        public Guid? EmployeeID { get; set; }

        public string ChangedOn { get; set; }
    }
}
