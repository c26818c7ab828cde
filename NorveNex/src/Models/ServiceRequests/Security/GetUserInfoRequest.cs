/*
 * Loads the signed-in user's profile and makes it the current Realm user. GetUserInfo deserializes
 * the body straight into AccountUser. On success, inside one Realm write, it sets
 * AccountUser.Current and fills PersistentSMSPhone from a single validation number before saving.
 */
using Newtonsoft.Json;
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Security
{
    public class GetUserInfoRequest : ServiceRequest
    {
        public override string Url => $"{ServicesNorveNex.BaseUrl}/account/getuserinfo";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// Uses ConsolidatedViewHeaders rather than the ServicesNorveNex headers used by the other
        /// requests here.
        /// </summary>
        public override Dictionary<string, string> Headers => new ConsolidatedViewHeaders().Headers;

        public static async Task<GetUserInfoResponse> GetUserInfo(CancellationToken token = default)
        {
            var response = await ServiceRequestHandler.MakeServiceCall(
                new GetUserInfoRequest(),
                token: token,
                parseResponseContent: content =>
                        {
                            // The whole body is read as an AccountUser. The response type is built
                            // locally rather than deserialized as GetUserInfoResponse.
                            var accountUser = JsonConvert.DeserializeObject<AccountUser>(content);
                            return new GetUserInfoResponse { AccountUser = accountUser };
                        });

            if (!response.IsError)
            {
                RealmManager.Write(() =>
                {
                    // The phone list is captured before Current is reassigned.
                    List<ValidationPhoneNumber> phoneNumbers = response?.AccountUser?.ValidationPhoneNumbers;
                    AccountUser.Current = response?.AccountUser;
                    if (AccountUser.Current != null)
                    {
                        // Copies the number only when exactly one is present. With zero or
                        // several, PersistentSMSPhone keeps its deserialized value.
                        if (phoneNumbers?.Count == 1) { AccountUser.Current.PersistentSMSPhone = phoneNumbers[0].PhoneNumber; };
                        RealmManager.AddOrUpdate(AccountUser.Current);
                    }
                });
            }

            return response;
        }
    }
}
