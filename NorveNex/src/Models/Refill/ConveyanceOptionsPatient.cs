/*
 * Describes a patient's addresses and phone for a refill's conveyance choice and resolves the name
 * and person ID by looking up the stored patient on each read.
 */
using NorveNex.Models.Patients;

namespace NorveNex.Models.Refill
{
    public class ConveyanceOptionsPatient
    {
        public string NorveNexPatientID { get; set; }
        public PatientAddress PatientAddress { get; set; }
        public PatientAddress DeliveryAddress { get; set; }
        public PatientAddress MailingAddress { get; set; }
        public string PatientPhone { get; set; }
        public string DataExchangeIdentifier { get; set; }

        public string PatientName
        {
            get
            {
                // Falls back to the localized unknown-patient text when no patient matches.
                return Patient.GetPatientByNorveNexPatientID(NorveNexPatientID)?.FullName ?? AppResources.Unknown_Patient;
            }
        }

        public string PioneerPersonID
        {
            get
            {
                // Null when no patient matches; otherwise the person ID for this
                // DataExchangeIdentifier.
                return Patient.GetPatientByNorveNexPatientID(NorveNexPatientID)?.GetPioneerPersonID(DataExchangeIdentifier);
            }
        }
    }
}
