/*
 * Fetches the NorveNex access token with a GET to the auth endpoint and maps the reply onto
 * GetNorveNexTokenResponse through ResultWithDataResponse deserialization.
 * TokenManager.GetAndStoreNorveNexToken calls GetNorveNexToken and saves only access_token into
 * the user session.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.ServiceRequests.Security
{
    public class GetNorveNexTokenResponse
    {
        public string access_token;
        public bool isUserAbsentLocally;
        public string firstName;
        public string lastName;
        public string smsPhoneNumber;
        public string globalUserID;
        public string lastLocationGroupID;
    }
    
    public class GetNorveNexTokenRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/auth/norvenex-token";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Get;
        Dictionary<string, string> headers;
        /// <summary>
        /// Built on first read and then cached, so header entries added to it before sending stay
        /// on this request instance.
        /// </summary>
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);

        public static async Task<ResultWithDataResponse<GetNorveNexTokenResponse>> GetNorveNexToken(CancellationToken token = default(CancellationToken))
            => await ServiceRequestHandler.MakeServiceCall(new GetNorveNexTokenRequest(), null ,null, null, token, ResultWithDataResponse<GetNorveNexTokenResponse>.DeserializeResponse, null);
    }
}
