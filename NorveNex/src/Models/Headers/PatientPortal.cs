/*
 * Builds Patient Portal request headers from the current session token and the portal ID common
 * header. BaseUrl is read from BaseURLManager.PatientPortal on each access.
 */
using System.Collections.Generic;
using NorveNex.Models.Extensions;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;

namespace NorveNex.Models.Headers
{
    public class PatientPortal
    {
        public static string BaseUrl => BaseURLManager.PatientPortal;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public PatientPortal()
        {
            var commonHeaderKeys = new List<CommonHeaders.HeadersEnum>()
            {
                CommonHeaders.HeadersEnum.portalid, 
            };

            var commonHeaders = CommonHeaders.ReturnCommonHeaders(commonHeaderKeys);

            // Skipped entirely when no token exists, so unauthenticated calls send no
            // authorization key.
            if (UserSession.GetSessionToken() != null)
            {
                Headers.Add("authorization", "Bearer " + UserSession.GetSessionToken());
            }

            Headers.Append(commonHeaders);
        }
    }
}
