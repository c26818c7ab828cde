/*
 * Models one prescription from the refill list and converts it into the app's medication model.
 * GetMedicationInfo copies the fields the medication screens use into a new MedicationInformation
 * and leaves out the pharmacy, status and refill-availability fields. It rebuilds each detail row
 * with this RxID and a fresh key. GetPatient links back to the locally stored patient through
 * NorveNexPatientID.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// The numeric values are fixed, so a 0 or 1 from the server maps directly to a member.
        /// </summary>
        public enum PatientRxActiveStatusType
        {
            Inactive = 0,
            Active = 1
        }

        public string RxID { get; set; }

        public int RxNumber { get; set; }

        public string DispensedItemName { get; set; }

        public string PrescribedItemName { get; set; }

        public bool Discontinued { get; set; }

        /// <summary>
        /// Copied into both PioneerPersonID and PersonID of the medication model.
        /// </summary>
        public string PatientPersonID { get; set; }

        public string NorveNexPatientID { get; set; }

        public string PatientName { get; set; }

        public string DataExchangeIdentifier { get; set; }

        public string PharmacyName { get; set; }

        public PatientRxActiveStatusType PatientStatus { get; set; }

        public bool IsSystemActive { get; set; }

        public bool CanRequestRefill { get; set; }

        public string UnAvailableMessage { get; set; }

        public string RefillRequestStatus { get; set; }

        public int? RefillRequestSortOrder { get; set; }

        public DateTimeOffset? LastSoldOn { get; set; }

        public int? DaysSupply { get; set; }

        /// <summary>
        /// Kept as received; nothing here derives it from LastSoldOn and DaysSupply.
        /// </summary>
        public DateTimeOffset? DaysSupplyEndsOn { get; set; }

        public DateTimeOffset? DataExchangeLastUpdatedOn { get; set; }

        public string NDC { get; set; }

        public string Directions { get; set; }

        public string ItemImprintDescription { get; set; }

        public string ItemImprintSide1 { get; set; }

        public string ItemImprintSide2 { get; set; }

        public string MedsOnCueURL { get; set; }

        public List<MedicationDetail> ListItems { get; set; }

        /// <summary>
        /// The medication's name as the patient knows it: the dispensed name, else the prescribed one.
        /// </summary>
        public string Name => string.IsNullOrWhiteSpace(DispensedItemName) ? PrescribedItemName : DispensedItemName;

        /// <summary>
        /// Looks the patient up by NorveNexPatientID, not by PatientPersonID.
        /// </summary>
        public Patient GetPatient()
        {
            return Patient.GetPatientByNorveNexPatientID(NorveNexPatientID);
        }

        /// <summary>
        /// This prescription as a (not stored) MedicationInformation, for the medication rows, the details page and the cache.
        /// </summary>
        public MedicationInformation GetMedicationInfo()
        {
            var medication = new MedicationInformation
            {
                RxID = RxID,
                RxNumber = RxNumber,
                PioneerPersonID = PatientPersonID,
                PersonID = PatientPersonID,
                PatientName = PatientName,
                DispensedItemName = DispensedItemName,
                PrescribedItemName = PrescribedItemName,
                Discontinued = Discontinued,
                NDC = NDC,
                Directions = Directions,
                ItemImprintDescription = ItemImprintDescription,
                ItemImprintSide1 = ItemImprintSide1,
                ItemImprintSide2 = ItemImprintSide2,
                MedsOnCueURL = MedsOnCueURL,
                RefillRequestSortOrder = RefillRequestSortOrder,
                LastSoldOn = LastSoldOn,
                DaysSupply = DaysSupply,
                DaysSupplyEndsOn = DaysSupplyEndsOn,
            };
            // A null list from the server is treated as empty, which gives a medication with no
            // detail rows.
            foreach (var item in ListItems ?? new List<MedicationDetail>())
            {
                // Each row is rebuilt from its title and data and stamped with this prescription's
                // RxID. SetKey is called only after RxID is assigned, so a key built from RxID
                // sees the right value.
                var detail = new MedicationDetail(item.Title, item.Data) { RxID = RxID };
                detail.SetKey();
                medication.ListItems.Add(detail);
            }
            return medication;
        }
    }
}
