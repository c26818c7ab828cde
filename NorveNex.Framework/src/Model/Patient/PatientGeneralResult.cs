/*
 * Holds one patient identity with the same name, account and group fields as PatientResult, plus
 * the address, contacts, insurance, health conditions and allergies for that identity.
 * PatientProfileResult lists these as Identities and picks its display name and primary patient
 * from them.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Extensions;
using NorveNex.Framework.Model.General;

namespace NorveNex.Framework.Model.Patient
{
    public class PatientGeneralResult
    {
        public Guid GroupOwnerID { get; set; }
        public Guid NorveNexPatientID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public bool IsPrimary { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public int Age { get; set; }
        public string PreferredName { get; set; }
        public DateTime? BornOn { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// Same rule as PatientResult: a non-blank PreferredName wins; otherwise the first and last
        /// names are joined by one space.
        /// </summary>
        public string DisplayName => !PreferredName.IsNullOrWhiteSpace() ? PreferredName : FirstName + " " + LastName;
        public string EmailAddress { get; set; }
        public Guid? GlobalUserID { get; set; }
        public string UserName { get; set; }
        public bool IsGroupOwner { get; set; }
        public bool IsGroupMember { get; set; }
        /// <summary>
        /// An IEnumerable here, where PatientResult uses a List.
        /// </summary>
        public IEnumerable<Guid> GroupNorveNexPatientIDs { get; set; }
        public Address Address { get; set; }
        public IEnumerable<ContactResult> Contacts { get; set; }
        public IEnumerable<InsuranceResult> InsuranceList { get; set; }
        public IEnumerable<HealthConditionResult> HealthConditions { get; set; }
        public IEnumerable<AllergyResult> AllergyList { get; set; }
    }
}
