/*
 * Sends a profile update for the locally stored account and keeps the session token current.
 * SendUpdateUserProfileRequest takes the GlobalUserID from the first AccountUser in Realm and
 * posts it with the supplied fields. On a successful reply it reads the Authorization header and
 * hands the last space-separated part to UserSession as the new session token.
 * UpdateUserProfileResponse changes which text is reported as the error.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Account
{
    public class UpdateUserProfileResponse : BaseResponse
    {
        //Use Error Message for UserMessage
        public string Message;
        public string Audit_Message;

        public override string ErrorMessage
        {
            get
            {
                // Message replaces the base error text only when both it and ErrorTextAdditional
                // are set. If either is null, the base ErrorMessage is used.
                if (ErrorTextAdditional != null && Message != null)
                {
                    return Message;
                }

                return base.ErrorMessage;
            }
        }
    }

    public class UpdateUserProfileRequest : ServiceRequest
    {
        public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/UpdateUser";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public static async Task<UpdateUserProfileResponse> SendUpdateUserProfileRequest(string password, bool ignorePhone, string smsPhone = null, string username = null, string firstName = null, string lastName = null, string emailAddress = null)
        {
            // Expects at least one AccountUser in Realm. The first one returned supplies the
            // GlobalUserID.
            var GlobalUserID = RealmManager.All<AccountUser>().ToList().FirstOrDefault().GlobalUserID;

            var requestData = new Dictionary<string, object>() {
                { "GlobalUserID", GlobalUserID },
            { "Password", password},
            { "Username", username },
            { "FirstName", firstName },
            { "LastName", lastName },
            { "EmailAddress", emailAddress?.Trim().ToLower() },
            { "SmsPhone", ignorePhone ? UserSession.GetUserSession().UserData.PersistentSMSPhone : smsPhone },
        };

            var response = await ServiceRequestHandler.MakeServiceCall<UpdateUserProfileResponse>(new UpdateUserProfileRequest(), requestData);

            // update the session token
            if (!response.IsError && response.Headers != null)
            {
                IEnumerable<string> response_headers;
                string token = null;
                if (response.Headers.TryGetValues("Authorization", out response_headers))
                {
                    // Only the first Authorization value is used.
                    token = response_headers.First();
                }

                if (token != null)
                {
                    // For a header of "Bearer abc", this keeps "abc". A value with no space is
                    // kept whole.
                    UserSession.SetSessionToken(token.Split(' ').Last());
                }
            }

            return response;
        }
    }
}
