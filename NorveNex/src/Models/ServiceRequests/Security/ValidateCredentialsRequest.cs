/*
 * Logs in with a username and password, then turns the reply into session state.
 * ValidateCredentials posts the credentials and passes the AuthenticationResult to
 * ProcessAuthenticationResult. That method is public and static so other login paths can reuse it.
 * It stores a new UserSession and the refresh token on success. It also makes sure UserMessage
 * holds text for display.
 */
using NorveNex.Framework;
using NorveNex.Models.Headers;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Security
{
    public class ValidateCredentialsRequest : ServiceRequest
    {
        public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/Login";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<AuthenticationResult> ValidateCredentials(string username, string password, CancellationToken token = default(CancellationToken), string deviceId = null)
        {
            object requestData;

            requestData = new
            {
                Username = username,
                Password = password,
            };

            // The cancellation token is passed through to the service call.
            var response = await ServiceRequestHandler.MakeServiceCall<AuthenticationResult>(new ValidateCredentialsRequest(), requestData, token:token);
            ProcessAuthenticationResult(response);

            return response;
        }

        /// <summary>
        /// Callers must invoke this right after their login call, so that the session and the
        /// refresh token are set together.
        /// </summary>
        public static void ProcessAuthenticationResult(AuthenticationResult response)
        {
            // if there are no errors thus far in the process accept the token as the session
            if (response != null && !response.IsError)
            {
                // A new session replaces the old one. It carries over the ID, user data, location
                // ID and access token from the reply.
                UserSession newSession = new UserSession
                {
                    UserSessionID = response.UserSessionID,
                    UserData = response.UserData,
                    AuthenticationLocationID = response.AuthenticationLocationID,
                    Token = response.Token,
                };
                UserSession.SetUserSession(newSession);
                // The refresh token is saved only on a non-error reply.
                RefreshToken.Save(response.RefreshToken);
            }

            // With ResultCode NoErrors, any error text is copied into UserMessage. Otherwise an
            // empty UserMessage is filled from the result code, and a message already sent by the
            // service is kept.
            if(response.ResultCode == ServiceResult.NoErrors && !string.IsNullOrEmpty(response.ErrorMessage)) 
            {
                response.UserMessage = response.ErrorMessage;
            }
            else if (string.IsNullOrEmpty(response.UserMessage))
            {
                response.UserMessage = response.ResultCode.ToUserMessage();
            }

        }

        ServicesNorveNex service = new ServicesNorveNex();
    }
}
