/*
 * Requests the dashboard's most relevant message with a GET to /Dashboard/MostRelevantMessage,
 * using MakeServiceCall's default error handling.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.NotificationHub;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.NotificationHub
{
    public class MostRelevantMessageRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Dashboard/MostRelevantMessage";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// A new ServicesNorveNex, and so a fresh header set, is made on every read of Headers;
        /// Send reads it once per call.
        /// </summary>
        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public static Task<MostRelevantMessageResponse> SendMostRelevantMessageRequest()
        {
            return ServiceRequestHandler.MakeServiceCall<MostRelevantMessageResponse>(new MostRelevantMessageRequest());
        }
    }
}
