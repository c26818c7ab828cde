/*
 * Sends a PUT to the users LorririaMap endpoint using identifiers from the current user session,
 * then records locally whether that call succeeded. The static method builds the request and hands
 * the session data to the shared service call handler as header info. Once the response arrives,
 * inside a single RealmManager write, it updates the first stored LastLorririaUserMappingResult or
 * creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Messaging;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;

namespace NorveNex.ServiceRequests.Messaging
{
    public class LorririaMapUsersRequest : ServiceRequest
    {
        private Dictionary<string, string> headers;

        public override string Url => ServicesNorveNex.BaseUrl + "/Users/LorririaMap";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Put;

        public override Dictionary<string, string> Headers
        {
            get
            {
                // The headers are built on first read and then reused for the life of this request
                // instance.
                if (headers == null)
                {
                    headers = new ServicesNorveNex().Headers;
                }
                return headers;
            }
        }

        public static async Task<BaseResponseJSONArray<ServiceResultDetail>> PutLorririaMapUsers(CancellationToken token = default(CancellationToken))
        {
            var userSession = UserSession.GetUserSession();
            // Each field is null when there is no session or no user data, and the call is still
            // made.
            var headerInfo = new
            {
                NorveNexPatientID = userSession?.UserData?.NorveNexPatientID,
                EmailAddress = userSession?.UserData?.EmailAddress,
                UserName = userSession?.UserData?.UserName
            };
            var response = await ServiceRequestHandler.MakeServiceCallJSONArray<ServiceResultDetail>(new LorririaMapUsersRequest(), headerInfo, null, token);
            // Only the first stored result is used, so repeated calls overwrite a single record
            // instead of adding new ones.
            var lastResult = RealmManager.All<LastLorririaUserMappingResult>().FirstOrDefault();
            RealmManager.Write(delegate
            {
                // A record that is no longer valid is replaced by a fresh one rather than written
                // to.
                if (lastResult != null && lastResult.IsValid)
                {
                    // A null response counts as a failure, because null == false evaluates to
                    // false.
                    lastResult.CallMadeSuccessfully = response?.IsError == false;
                }
                else
                {
                    lastResult = new LastLorririaUserMappingResult
                    {
                        CallMadeSuccessfully = response?.IsError == false
                    };
                }
                RealmManager.AddOrUpdate(lastResult);
            });
            return response;
        }
    }
}
