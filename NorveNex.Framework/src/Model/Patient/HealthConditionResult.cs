/*
 * Describes one of a patient's health conditions, with its codes in several coding systems and
 * optional start and end dates.
 */
using System;

namespace NorveNex.Framework.Model.Patient
{
    public class HealthConditionResult
    {
        public Guid PatientConditionID { get; set; }
        public Guid NorveNexPatientId { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public ConditionCodeType Type { get; set; }
        /// <summary>
        /// Built from the enum's name, then ": " and Code; a null Code leaves just the name
        /// followed by ": ".
        /// </summary>
        public string TypeDescription => Type + ": " + Code;
        public int? DiseaseID { get; set; }
        public string ICD10Code { get; set; }
        public string ICD9Code { get; set; }
        public long? SNOMEDConceptID { get; set; }
        public int? MedicalConditionCode { get; set; }
        public DateTime? ConditionStartDate { get; set; }
        public DateTime? ConditionEndDate { get; set; }
    }
}
