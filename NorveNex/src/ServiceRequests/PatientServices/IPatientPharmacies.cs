/*
 * Contract for getting a patient's pharmacy locations within a group owner, as a cancellable JSON
 * array response.
 */
using NorveNex.Models.ServiceRequests;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.ServiceRequests.PatientServices
{
    public interface IPatientPharmacies
    {
        Task<BaseResponseJSONArray<LocationResponse>> Get(string groupOwnerID, string norveNexPatientID, CancellationToken token = default);
    }
}
