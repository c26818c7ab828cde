/*
 * Sends a PUT to the account token user endpoint and returns the message and user id from the
 * reply. TokenManager calls PutTokenUser after a background token renewal and only goes on to load
 * user data when this call has no error. The constructor is private, so PutTokenUser is the only
 * way to build a request.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Security
{
    public class TokenUserResponse : BaseResponse
    {
        public string Audit_Message;
        public string Message;
        public string UserID;
    }

    public class TokenUserRequest : ServiceRequest
    {
        /// <summary>
        /// The flag is interpolated with bool.ToString, so true gives "?forceUpdate=True".
        /// </summary>
        public override string Url => ServicesNorveNex.BaseUrl + $"/Account/Token/User?forceUpdate={_forceUpdate}";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Put;
        Dictionary<string, string> headers;
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);
        private bool _forceUpdate;

        private TokenUserRequest(bool forceUpdate)
        {
            _forceUpdate = forceUpdate;
        }

        public static async Task<TokenUserResponse> PutTokenUser(bool forceUpdateFromLogin = false, CancellationToken token = default(CancellationToken))
        {
            return await ServiceRequestHandler.MakeServiceCall<TokenUserResponse>(new TokenUserRequest(forceUpdateFromLogin),null, null, null, token, null, null);
        }
    }
}
