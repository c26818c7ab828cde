using System;
using System.Linq;
using NorveNex.Models.Medication;
using NorveNex.Models.Patients;

namespace NorveNex.ServiceRequests.Refill.GetRefills
{
    /// <summary>
    /// A prescription as the refill list returns it: the medication, whose it is, at which pharmacy, whether it
    /// can be refilled now, and the state of a refill request in progress.
    /// </summary>
    public class RefillPrescriptionInfo
    {
        public enum PatientRxActiveStatusType
        {
            Inactive = 0,
            Active = 1
        }

        public string RxID { get; set; }

        public string RxNumber { get; set; }

        public string DispensedItemName { get; set; }

        public string PatientPersonID { get; set; }

        public string NorveNexPatientID { get; set; }

        public string DataExchangeIdentifier { get; set; }

        public string PharmacyName { get; set; }

        public PatientRxActiveStatusType PatientStatus { get; set; }

        public bool IsSystemActive { get; set; }

        public bool CanRequestRefill { get; set; }

        public string UnAvailableMessage { get; set; }

        public string RefillRequestStatus { get; set; }

        public int? RefillRequestSortOrder { get; set; }

        public DateTimeOffset? LastSoldOn { get; set; }

        public DateTimeOffset? DataExchangeLastUpdatedOn { get; set; }

        public Patient GetPatient()
        {
            return Patient.GetPatientByNorveNexPatientID(NorveNexPatientID);
        }

        /// <summary>
        /// The stored medication of this prescription, from its patient's health profile.
        /// </summary>
        public MedicationInformation GetMedicationInfo()
        {
            return GetPatient()?.Medications.FirstOrDefault(m => string.Equals(m.RxID, RxID, StringComparison.OrdinalIgnoreCase));
        }
    }
}
