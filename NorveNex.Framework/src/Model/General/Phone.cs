/*
 * Simple pair of a phone record identifier and its number, which can be built empty or from both
 * values.
 */
using System;

namespace NorveNex.Framework.Model.General
{
    public class Phone
    {
        public Guid PatientPhoneID { get; set; }
        public string PhoneNumber { get; set; }

        public Phone() { }

        public Phone(Guid phoneId, String phoneNumber)
        {
            this.PatientPhoneID = phoneId;
            this.PhoneNumber = phoneNumber;
        }
    }
}
