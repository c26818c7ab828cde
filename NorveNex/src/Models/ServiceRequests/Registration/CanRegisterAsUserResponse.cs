/*
 * Posts a username and password to the account service's CanRegisterAsUser endpoint and returns
 * the parsed result, a ResultListWithData wrapping a list of AccountDetails. The static
 * GetCanRegisterAsUser puts the two credentials into an anonymous object. It then hands
 * ServiceRequestHandler.MakeServiceCall both that object and a new instance of this class, which
 * supplies the URL, POST method and headers.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Registration;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class CanRegisterAsUserResponse : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/CanRegisterAsUser";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        private ServicesNorveNex service = new ServicesNorveNex();
        /// <summary>
        /// Headers come from the ServicesNorveNex instance created with each request object, so
        /// every call gets its own instance.
        /// </summary>
        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<ResultListWithData<List<AccountDetails>>> GetCanRegisterAsUser(string username, string password)
        {
            object requestData = new
            {
                username = username,
                password = password
            };

            return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<List<AccountDetails>>>(new CanRegisterAsUserResponse(), requestData);
        }
    }
}
