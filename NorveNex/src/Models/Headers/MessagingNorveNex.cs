/*
 * Builds headers for Messaging service calls from the current session, the chosen authentication
 * type, the first-installed version record, and seven device common headers (every key except
 * portalid). The session is read once at construction, so an instance reflects the login state at
 * the moment it was created.
 */
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Device;
using NorveNex.Models.Extensions;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;

namespace NorveNex.Models.Headers
{
    public class MessagingNorveNex
    {
        public enum AuthenticationType
        {
            JWT, 
            SharedKey
        }

        public static string BaseUrl => BaseURLManager.Messaging+"/Messaging";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public MessagingNorveNex(AuthenticationType AuthType = AuthenticationType.JWT)
        {
            var userSession = UserSession.GetUserSession();
            // These three keys are added even without a session, in which case they carry null
            // values.
            Headers = new Dictionary<string, string>
            {
                {"evvorio_locid", userSession?.AuthenticationLocationID},
                {"evvorio-app.person.id", userSession?.UserData.NorveNexPatientID},
                {"evvorio-DataExchangeIdentifier", userSession?.UserData.PrimaryDataExchangeIdentifier}
            };

            if (userSession != null)
            {
                var user = userSession.UserData;
                Headers.AddIfNotNull("evvorio-app.person.firstname", user.FirstName);
                Headers.AddIfNotNull("evvorio-app.person.lastname", user.LastName);
            }

            // JWT sends version "4" with the session token; SharedKey sends "5" with a fixed
            // shared token that does not depend on the user.
            if (AuthType == AuthenticationType.JWT) {
                Headers.Add("evvorio-token-version", "4");
                Headers.Add("evvorio-SecurityToken", UserSession.GetSessionToken());
            }
            else {
                Headers.Add("evvorio-token-version", "5");
                Headers.Add("evvorio-SecurityToken", "YOUR_SHARED_SECURITY_TOKEN");
            }


            string firstInstalledVersion = null;
            try
            {
                // Uses the first stored InitiallyInstalledOnVersion record. If none exists,
                // ElementAt throws and the catch leaves the value null.
                firstInstalledVersion = RealmManager.All<InitiallyInstalledOnVersion>().ElementAt(0).FirstInstalledOnVersion;
            }
            catch
            {
                firstInstalledVersion = null;
            }
            
            // Added unconditionally, so the key is present with a null value when no record was
            // found.
            Headers.Add("evvorio-app.FirstInstalledVersion", firstInstalledVersion);

            var commonHeaderKeys = new List<CommonHeaders.HeadersEnum>()
            {
                CommonHeaders.HeadersEnum.prxdevicename,
                CommonHeaders.HeadersEnum.prxdevicemodel,
                CommonHeaders.HeadersEnum.prxdeviceid,
                CommonHeaders.HeadersEnum.prxdevicesystemname,
                CommonHeaders.HeadersEnum.prxappversion,
                CommonHeaders.HeadersEnum.prxdevicesystemversion,
                CommonHeaders.HeadersEnum.prxdevicetype
            };

            var commonHeaders = CommonHeaders.ReturnCommonHeaders(commonHeaderKeys);
            Headers.Append(commonHeaders);
        }
    }
}
