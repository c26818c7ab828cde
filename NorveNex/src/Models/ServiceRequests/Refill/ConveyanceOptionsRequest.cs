/*
 * Sends the GET for a pharmacy's refill conveyance options. The identifier goes in the path, and
 * the patient IDs are joined into one parameter passed to ServiceRequestHandler.MakeServiceCall.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Refill;

namespace NorveNex.Models.ServiceRequests.Refill
{
    /// <summary>
    /// How a pharmacy can hand refills to the given patients (pickup and its times, delivery, mail), with their addresses,
    /// the pharmacy's refill disclaimers and its calendar.
    /// </summary>
    public class ConveyanceOptionsRequest : ServiceRequest
    {
        private readonly string DataExchangeIdentifier;

        public override string Url => ServicesNorveNex.BaseUrl + "/refill/" + DataExchangeIdentifier + "/conveyanceoptions";

        /// <summary>
        /// The log form swaps the identifier for a placeholder, so the identifier does not appear
        /// in logs.
        /// </summary>
        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/refill/<DataExchangeIdentifier>/conveyanceoptions";

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// New headers are built each time Headers is read.
        /// </summary>
        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public ConveyanceOptionsRequest(string dataExchangeIdentifier)
        {
            DataExchangeIdentifier = dataExchangeIdentifier;
        }

        public static Task<ConveyanceOptionsResponse> SendConveyanceOptionsRequest(string dataExchangeIdentifier, List<string> norveNexPatientIDs)
        {
            // For example, the IDs 12 and 34 give "12,34". A null or empty list gives an empty
            // value instead of failing.
            var parameters = new Dictionary<string, string>
            {
                { "norveNexPatientIDs", string.Join(",", norveNexPatientIDs ?? new List<string>()) }
            };

            return ServiceRequestHandler.MakeServiceCall<ConveyanceOptionsResponse>(new ConveyanceOptionsRequest(dataExchangeIdentifier), null, parameters);
        }
    }
}
