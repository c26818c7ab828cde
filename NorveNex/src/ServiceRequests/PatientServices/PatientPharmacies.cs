/*
 * Implements IPatientPharmacies by forwarding to PatientPharmaciesRequest.Send.
 */
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.PatientServices
{
    /// <inheritdoc />
    public class PatientPharmacies : IPatientPharmacies
    {
        /// <inheritdoc />
        public Task<BaseResponseJSONArray<LocationResponse>> Get(string groupOwnerID, string norveNexPatientID,
            CancellationToken token = new CancellationToken())
        {
            // Returns that task directly without awaiting it.
            return PatientPharmaciesRequest.Send(groupOwnerID, norveNexPatientID, token);
        }
    }
}
