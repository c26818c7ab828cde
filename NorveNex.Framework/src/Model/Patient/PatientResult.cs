/*
 * Holds one patient identity with name parts, age, birth date, gender, account details and group
 * membership, and implements INamedPerson. IsGroupOwner and IsGroupMember are independent flags.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Extensions;
using NorveNex.Framework.Interface;

namespace NorveNex.Framework.Model.Patient
{
    public class PatientResult : INamedPerson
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
        /// A non-blank PreferredName wins; otherwise the first and last names are joined by a
        /// space, so "Ann" and "Lee" give "Ann Lee", and a null first name gives " Lee".
        /// </summary>
        public string DisplayName => !PreferredName.IsNullOrWhiteSpace() ? PreferredName : FirstName + " " + LastName;
        public string EmailAddress { get; set; }
        public Guid? GlobalUserID { get; set; }
        public string UserName { get; set; }
        public bool IsGroupOwner { get; set; }
        public bool IsGroupMember { get; set; }
        public List<Guid> GroupNorveNexPatientIDs { get; set; }
    }
}
