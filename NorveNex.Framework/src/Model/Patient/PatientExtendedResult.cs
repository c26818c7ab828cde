/*
 * Holds the patient picture, kept as a string.
 */
namespace NorveNex.Framework.Model.Patient
{
    public class PatientExtendedResult
    {
        public string PatientPicture { get; set; }
    }
}
