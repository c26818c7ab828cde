/*
 * Contract for reading a patient's profile data: medications, insurance policies, allergies and
 * healthcare team members. Each lookup takes the NorveNex patient ID as a string, returns a JSON
 * array response and accepts an optional cancellation token. A read-only group owner ID is also
 * exposed to callers.
 */
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Medication;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Patients.Profile
{
    public interface IPatientService
    {
        string GroupOwnerID { get; }
        Task<BaseResponseJSONArray<MedicationInformation>> Medications(string norveNexPatientID, CancellationToken cancellationToken = default);

        Task<BaseResponseJSONArray<InsurancePolicy>> Insurance(string norveNexPatientID, CancellationToken cancellationToken = default);
        Task<BaseResponseJSONArray<Allergy>> Allergies(string norveNexPatientID, CancellationToken cancellationToken = default);
        Task<BaseResponseJSONArray<HealthcareTeamMember>> HealthcareTeam(string norveNexPatientID, CancellationToken cancellationToken = default);
    }
}
