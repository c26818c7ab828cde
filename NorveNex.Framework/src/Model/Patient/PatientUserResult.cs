/*
 * Summarizes a patient's user account: identifiers, username, email, active flag and name.
 */
using System;

namespace NorveNex.Framework.Model.Patient
{
    public class PatientUserResult
    {
        public Guid DataExchangeIdentifier { get; set; }
        public Guid NorveNexPatientID { get; set; }
        /// <summary>
        /// Read-only and always equal to NorveNexPatientID, so it cannot be set separately.
        /// </summary>
        public Guid GroupOwnerID => NorveNexPatientID;
        public Guid? GlobalUserID { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public bool UserActive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
