/*
 * Sends a POST to the refill status path of one pharmacy, named by its data exchange identifier,
 * carrying the Active flag and the list of RxIDs, and reads back a response whose Updated holds an
 * integer. The static SendUpdateRefillMedStatusRequest builds the request and hands it, with the
 * anonymous payload, to ServiceRequestHandler.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Refill.UpdateRefillMedStatus
{
    /// <summary>
    /// Marks prescriptions at one pharmacy active or inactive on the patients' refill list.
    /// </summary>
    public class UpdateRefillMedStatusRequest : ServiceRequest
    {
        private readonly string DataExchangeIdentifier;

        public override string Url => ServicesNorveNex.BaseUrl + "/refill/" + DataExchangeIdentifier + "/status";

        /// <summary>
        /// Mirrors Url with a placeholder in place of the identifier.
        /// </summary>
        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/refill/<DataExchangeIdentifier>/status";

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public UpdateRefillMedStatusRequest(string dataExchangeIdentifier)
        {
            DataExchangeIdentifier = dataExchangeIdentifier;
        }

        public static Task<UpdateRefillMedStatusResponse> SendUpdateRefillMedStatusRequest(string dataExchangeIdentifier, bool active, List<string> rxIDs)
        {
            // Every RxID in the list gets the same Active value, so setting some active and others
            // inactive takes two calls.
            return ServiceRequestHandler.MakeServiceCall<UpdateRefillMedStatusResponse>(new UpdateRefillMedStatusRequest(dataExchangeIdentifier),
                new { Active = active, RxIDs = rxIDs });
        }
    }

    public class UpdateRefillMedStatusResponse : BaseResponse
    {
        public int Updated { get; set; }
    }
}
