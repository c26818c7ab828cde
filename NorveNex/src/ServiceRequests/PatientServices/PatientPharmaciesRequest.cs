using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.PatientServices
{
    /// <summary>
    /// GetPatientPharmacies
    /// Returns a list of pharmacies that match the last pharmacies dispensed to a patient
    /// </summary>
    public class PatientPharmaciesRequest : ServiceRequest
    {
        private readonly string GroupOwnerID;
        private readonly string NorveNexPatientID;

        private Dictionary<string, string> headers;

        /// <inheritdoc />
        public override string Url =>
            ServicesNorveNex.BaseUrl + "/Patient/GetPatientPharmacies" + "?groupOwnerID=" + GroupOwnerID +
            "&norveNexPatientId=" + NorveNexPatientID;

        /// <inheritdoc />
        public override string LogFriendlyUrl =>
            ServicesNorveNex.BaseUrl + "/Patient/GetPatientPharmacies?groupOwnerID=<GroupOwnerID>&norveNexPatientId=<NorveNexPatientID>";

        /// <inheritdoc />
        public override HttpMethod Method => HttpMethod.Get;

        /// <inheritdoc />
        public override Dictionary<string, string> Headers
        {
            get
            {
                if (headers == null)
                {
                    headers = new ServicesNorveNex().Headers;
                }

                return headers;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientPharmaciesRequest"/> class.
        /// </summary>
        /// <param name="groupOwnerID">The group owner identifier.</param>
        /// <param name="norveNexPatientID">The norvenex patient identifier.</param>
        public PatientPharmaciesRequest(string groupOwnerID, string norveNexPatientID)
        {
            GroupOwnerID = groupOwnerID;
            NorveNexPatientID = norveNexPatientID;
        }

        /// <summary>
        /// Makes a PatientPharmaciesRequest and returns the response
        /// </summary>
        /// <param name="groupOwnerID">The group owner identifier.</param>
        /// <param name="norveNexPatientID">The norvenex patient identifier.</param>
        /// <param name="token">The token.</param>
        public static async Task<BaseResponseJSONArray<LocationResponse>> Send(string groupOwnerID,
            string norveNexPatientID, CancellationToken token = new CancellationToken())
        {
            return await ServiceRequestHandler.MakeServiceCallJSONArray<LocationResponse>(
                new PatientPharmaciesRequest(groupOwnerID, norveNexPatientID), null, null, token);
        }
    }
}
