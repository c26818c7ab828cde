/*
 * Requests the service status with a GET that carries the common headers but, because IncludeToken
 * is false, no token. The explicit interface member forwards to the static method, so callers can
 * reach it through IServiceStatusRequest as well as directly.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceStatus;

namespace NorveNex.ServiceRequests.ServiceStatus
{
    public class ServiceStatusRequest : ServiceRequest, IServiceStatusRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/ServiceStatus";

        /// <summary>
        /// The URL has no variable part, so its log form is the URL itself.
        /// </summary>
        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public override bool IncludeToken => false;

        Task<ServiceStatusResponse> IServiceStatusRequest.SendServiceStatusRequest() => SendServiceStatusRequest();

        public static Task<ServiceStatusResponse> SendServiceStatusRequest()
        {
            return ServiceRequestHandler.MakeServiceCall<ServiceStatusResponse>(new ServiceStatusRequest());
        }
    }
}
