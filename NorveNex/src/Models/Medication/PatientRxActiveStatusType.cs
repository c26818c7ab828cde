/*
 * Whether a patient prescription is active; Inactive is the zero, default value.
 */
namespace NorveNex.Models.Medication
{
    public enum PatientRxActiveStatusType
    {
        Inactive,
        Active
    }
}
