/*
 * Assembles the header set for ServicesNorveNex calls at construction. It includes the app ID, a
 * fixed mobile shared value, the session's primary data exchange identifier, the current culture,
 * an optional bearer token, and all eight CommonHeaders entries. Each instance reads the session
 * and culture anew, so a caller that builds one per request, as DeleteAccount's Headers property
 * does, picks up the latest login state.
 */
using System.Collections.Generic;
using NorveNex.Models.Device;
using NorveNex.Models.Extensions;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;

namespace NorveNex.Models.Headers
{
    public class ServicesNorveNex
    {
        public static string BaseUrl => BaseURLManager.ServicesNorveNex;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public ServicesNorveNex()
        {
            var deviceInfo = DeviceInformation.Instance;
            var userSession = UserSession.GetUserSession();
            // Replaces the field initializer's dictionary. A missing session or UserData leaves
            // evvorio_dei with a null value rather than omitting the key.
            Headers = new Dictionary<string, string>
            {
                {"evvorio-app.id", deviceInfo.ApplicationID},
                {"norvenex_mobile_ss", "YOUR_MOBILE_SHARED_SECRET" },
                {"evvorio_dei", userSession?.UserData?.PrimaryDataExchangeIdentifier},
                {"evvorio-device.culture", System.Globalization.CultureInfo.CurrentCulture?.ToString()}
                
            };

            if (UserSession.GetSessionToken() != null)
            {
                Headers.Add("authorization", "Bearer " + UserSession.GetSessionToken());
            }

            var commonHeaderKeys = new List<CommonHeaders.HeadersEnum>()
            {
                CommonHeaders.HeadersEnum.portalid,                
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
