/*
 * Fetches a patient's medications, insurance, allergies and healthcare team, each through its own
 * request class, always sending the group owner ID fixed at construction along with the patient
 * ID. Each method awaits its request and returns the response unchanged, passing the cancellation
 * token straight through.
 */
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Medication;
using NorveNex.Models.ServiceRequests;
using NorveNex.ServiceRequests.PatientServices;

namespace NorveNex.Models.Patients.Profile
{
    public class PatientService : IPatientService
    {
        /// <summary>
        /// Set once in the constructor and sent with every request, so one instance serves exactly
        /// one group owner.
        /// </summary>
        private readonly string groupOwnerID;
        public string GroupOwnerID => groupOwnerID;

        public PatientService(string groupOwnerID)
        {
            this.groupOwnerID = groupOwnerID;
        }

        public async Task<BaseResponseJSONArray<MedicationInformation>> Medications(string norveNexPatientID, CancellationToken cancellationToken = default)
        {
            // The token is passed by name here, unlike the positional argument used by the other
            // requests.
            return await PatientMedicationsRequest.Send(GroupOwnerID, norveNexPatientID, token: cancellationToken);
        }

        public async Task<BaseResponseJSONArray<InsurancePolicy>> Insurance(string norveNexPatientID, CancellationToken cancellationToken = default) 
        {
            return await PatientInsuranceRequest.Send(GroupOwnerID, norveNexPatientID, cancellationToken);
        }

        public async Task<BaseResponseJSONArray<Allergy>> Allergies(string norveNexPatientID, CancellationToken cancellationToken = default)
        {
            return await PatientAllergiesRequest.Send(GroupOwnerID, norveNexPatientID, cancellationToken);
        }

        public async Task<BaseResponseJSONArray<HealthcareTeamMember>> HealthcareTeam(string norveNexPatientID, CancellationToken cancellationToken = default) 
        {
            return await PatientHealthcareTeamRequest.Send(GroupOwnerID, norveNexPatientID, cancellationToken);
        }
    }
}
