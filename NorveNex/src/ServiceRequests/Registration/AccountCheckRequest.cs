/*
 * Describes a GET request to the account check endpoint of the NorveNex services, plus one static
 * method that sends it and returns the base response. The header dictionary is built on first read
 * and then kept, so headers added later stay on this instance, such as those from
 * TokenManager.AddKeycloakToken.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Registration
{
    public class AccountCheckRequest : ServiceRequest
    {
        public override string Url => BaseURLManager.ServicesNorveNex + "/Account/Check";
        
        public override string LogFriendlyUrl => Url;
        
        public override HttpMethod Method => HttpMethod.Get;

        Dictionary<string, string> headers;
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);

        public static async Task<BaseResponse> GetAccountCheckResult(CancellationToken token = default(CancellationToken))
        {
            return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(new AccountCheckRequest(),null,            null, null, token);
        }
    }
}
