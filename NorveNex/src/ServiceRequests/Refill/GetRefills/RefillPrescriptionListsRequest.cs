/*
 * Builds a GET request for the refill prescriptions at one pharmacy, named in the URL path by its
 * data exchange identifier, and runs it through ServiceRequestHandler to get a
 * RefillPrescriptionListsResponse. The static GetPrescriptions is the entry point: it creates the
 * request and adds the patient filter as a parameter only when one is given.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Refill.GetRefills
{
    /// <summary>
    /// The refill list: the prescriptions of the account's patients at one pharmacy, or of one patient there.
    /// </summary>
    public class RefillPrescriptionListsRequest : ServiceRequest
    {
        private readonly string DataExchangeIdentifier;

        public override string Url => ServicesNorveNex.BaseUrl + "/refill/" + DataExchangeIdentifier + "/prescriptions";

        /// <summary>
        /// Same path as Url, but a fixed placeholder stands in for the identifier.
        /// </summary>
        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/refill/<DataExchangeIdentifier>/prescriptions";

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// A new ServicesNorveNex is created on each read of this property to supply the headers.
        /// </summary>
        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public RefillPrescriptionListsRequest(string dataExchangeIdentifier)
        {
            DataExchangeIdentifier = dataExchangeIdentifier;
        }

        /// <param name="norveNexPatientID">One patient's prescriptions, or null for every patient of the account at the pharmacy.</param>
        public static Task<RefillPrescriptionListsResponse> GetPrescriptions(string dataExchangeIdentifier, string norveNexPatientID)
        {
            var parameters = new Dictionary<string, string>();
            // A null or empty patient ID adds no parameter, so the call covers every patient; the
            // second argument to MakeServiceCall is null for this GET.
            if (!string.IsNullOrEmpty(norveNexPatientID))
            {
                parameters.Add("norveNexPatientID", norveNexPatientID);
            }

            return ServiceRequestHandler.MakeServiceCall<RefillPrescriptionListsResponse>(new RefillPrescriptionListsRequest(dataExchangeIdentifier), null, parameters);
        }
    }

    public class RefillPrescriptionListsResponse : BaseResponse
    {
        public string UserMessage { get; set; }

        /// <summary>
        /// Starts as an empty list, so a response built without refills still has a list to
        /// iterate.
        /// </summary>
        public List<RefillPrescriptionInfo> Refills { get; set; } = new List<RefillPrescriptionInfo>();
    }
}
