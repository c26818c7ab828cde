/*
 * Carries the conveyance choices, pickup time options, patients, disclaimers and location calendar
 * for a refill, and narrows its patients to those who own selected medications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.Patients;
using NorveNex.Models.ServiceRequests;
using NorveNex.ServiceRequests.Refill.GetRefills;

namespace NorveNex.Models.Refill
{
    public class ConveyanceOptionsResponse : BaseResponse
    {
        public List<PickupType> ConveyanceOptions { get; set; }
        public List<AvailablePickupTimeOptions> PickupTimeOptions { get; set; }
        public List<ConveyanceOptionsPatient> Patients { get; set; }
        public List<RefillDisclaimer> RefillDisclaimers { get; set; }
        public LocationResponse Location { get; set; }
        public LocationCalendar LocationCalendar { get; set; }
        public bool IsPickupAvailable { get; set; }
        public bool IsDeliveryAvailable { get; set; }
        public bool IsMailAvailable { get; set; }

        public List<ConveyanceOptionsPatient> GetConveyanceOptionsPatientsWithSelectedMeds(List<RefillPrescriptionInfo> selectedMedications)
        {
            // Null or empty Patients yields a new empty list, not null.
            if (Patients == null || Patients.Count == 0)
            {
                return new List<ConveyanceOptionsPatient>();
            }

            // Keeps the first entry per NorveNexPatientID, so repeated entries for one patient
            // collapse to one.
            List<ConveyanceOptionsPatient> patientList = Patients.GroupBy(x => x.NorveNexPatientID).Select(y => y.First()).ToList();

            IEnumerable<string> patientPersonIDList = selectedMedications.Select(x => x.PatientPersonID).Distinct();

            // Each PioneerPersonID read does a patient lookup; medications for persons A and B
            // keep only patients resolving to A or B.
            return patientList.Where(patient => patientPersonIDList.Contains(patient.PioneerPersonID)).ToList();
        }
    }
}
