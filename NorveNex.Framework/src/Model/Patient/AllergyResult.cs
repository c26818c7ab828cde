/*
 * Describes one patient allergy record: the allergen description and codes, whether the patient is
 * allergic, a severity ID with its text, and a comment. None of the numeric fields are nullable.
 */
using System;

namespace NorveNex.Framework.Model.Patient
{
    public class AllergyResult
    {
        public Guid NorveNexPatientId { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public Guid PatientAllergyID { get; set; }
        public string Description { get; set; }
        public int AllergenGroupCode { get; set; }
        public int RoutedDosageFormMedicationID { get; set; }
        public bool IsAllergic { get; set; }
        public int SeverityTypeID { get; set; }
        public string Severity { get; set; }
        public string Comment { get; set; }
    }
}
