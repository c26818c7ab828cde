/*
 * Sends an HTTP DELETE for the account to ServicesNorveNex, building fresh ServicesNorveNex
 * headers each time Headers is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Extensions;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;

namespace NorveNex.ServiceRequests.Account
{
    public class DeleteAccount : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/" + _groupOwnerId;
        public override string LogFriendlyUrl => "/Account/{globalUserId}";
        public override HttpMethod Method => HttpMethod.Delete;
        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;
        /// <summary>
        /// Read once per instance from the first stored AccountUser. With no stored user it is null
        /// and the URL ends in "/Account/"; LogFriendlyUrl keeps the ID out of logs.
        /// </summary>
        readonly string _groupOwnerId = RealmManager.All<AccountUser>().FirstOrDefault()?.GlobalUserID;

        public static async Task<BaseResponse> SendRequest()
        {
            return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(new DeleteAccount());
        }
    }
}
