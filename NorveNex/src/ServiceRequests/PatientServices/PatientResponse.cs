/*
 * Carries a patient record as returned by the service and converts it into the app's Patient
 * model. ToPatient copies each field across and turns Guids into strings. A missing birth date
 * becomes DateTimeOffset.MinValue, a missing global user ID becomes null, and IsPrimary maps to
 * IsPrimaryAccountForLocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Patients;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.PatientServices
{
    public class PatientResponse : BaseResponse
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

        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }

        public Guid? GlobalUserID { get; set; }

        public string UserName { get; set; }

        public bool IsGroupOwner { get; set; }

        public bool IsGroupMember { get; set; }

        public List<Guid> GroupNorveNexPatientIDs { get; set; }

        public Patient ToPatient()
        {
            // Key gets the same Guid string that NorveNexPatientID receives below, so both
            // identify the same patient.
            Patient patient = new Patient
            {
                Age = Age,
                DataExchangeIdentifier = DataExchangeIdentifier.ToString(),
                Key = NorveNexPatientID.ToString()
            };
            // The implicit DateTime to DateTimeOffset conversion takes its offset from the value's
            // Kind: UTC gives a zero offset, and Local or Unspecified gives the local offset.
            patient.DateOfBirth = ((!BornOn.HasValue) ? DateTimeOffset.MinValue : ((DateTimeOffset)BornOn.Value));
            patient.DisplayName = DisplayName;
            patient.EmailAddress = EmailAddress;
            patient.FirstName = FirstName;
            patient.Gender = Gender;
            patient.GlobalUserID = ((!GlobalUserID.HasValue) ? null : GlobalUserID.Value.ToString());
            // GroupOwnerID is not nullable, so it is always converted to a string, even when it
            // was never set.
            patient.GroupOwnerID = GroupOwnerID.ToString();
            patient.IsGroupMember = IsGroupMember;
            patient.IsGroupOwner = IsGroupOwner;
            patient.IsPrimaryAccountForLocation = IsPrimary;
            patient.LastName = LastName;
            patient.MiddleName = MiddleName;
            patient.PreferredName = PreferredName;
            patient.NorveNexPatientID = NorveNexPatientID.ToString();
            patient.Salutation = Salutation;
            patient.Suffix = Suffix;
            patient.UserName = UserName;
            // Each Guid is appended as a string to the list the new Patient already holds; a null
            // or empty list adds nothing.
            if (GroupNorveNexPatientIDs != null && GroupNorveNexPatientIDs.Any())
            {
                foreach (Guid groupNorveNexPatientID in GroupNorveNexPatientIDs)
                {
                    patient.GroupNorveNexPatientIDs.Add(groupNorveNexPatientID.ToString());
                }
            }
            return patient;
        }
    }
}
