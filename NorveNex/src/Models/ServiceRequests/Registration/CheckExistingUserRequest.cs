/*
 * Posts a username and password to the account service's CheckExistingUser endpoint and returns
 * the parsed result. It uses the same pattern as the other registration requests: an anonymous
 * credentials object plus a new request instance go to ServiceRequestHandler.MakeServiceCall.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Registration;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class CheckExistingUserRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/CheckExistingUser";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        /// <summary>
        /// Unlike GetCanRegisterAsUser, the result wraps a single AccountDetails rather than a
        /// list.
        /// </summary>
        public static async Task<ResultListWithData<AccountDetails>> CheckExistingUser(string username, string password)
        {
            object requestData = new
            {
                username = username,
                password = password
            };

            return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<AccountDetails>>(new CheckExistingUserRequest(), requestData);
        }
    }
}
