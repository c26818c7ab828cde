/*
 * Describes one pay method on a patient's record: its type and type text, the company, effective
 * and expiration dates, an optional priority, a contact, and the card's ID, group, BIN and PCN
 * values.
 */
using System;
using NorveNex.Framework.Model.General;

namespace NorveNex.Framework.Model.Patient
{
    public class InsuranceResult
    {
        public Guid NorveNexPatientID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public bool IsPrimaryIdentity { get; set; }
        public PayMethodType PayMethodType { get; set; }
        public string PayMethodTypeDescription { get; set; }
        public string CompanyName { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int? Priority { get; set; }
        public ContactResult Contact { get; set; }
        public string IDNumber { get; set; }
        public string GroupID { get; set; }
        public string BIN { get; set; }
        public string PCN { get; set; }
    }
}
