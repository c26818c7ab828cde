using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.Device;
using Microsoft.AppCenter.Crashes;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests;
using Serilog;

namespace NorveNex.ServiceRequests.PushNotifications
{
    /// <summary>Tells the Lorriria Notification service to stop pushing notifications to this device </summary>
    public class LorririaUnenrollNotificationService : ServiceRequest
    {
        private Dictionary<string, string> headers;

        /// <inheritdoc cref="BaseURLManager.LorririaNotifications"/>
        public override string Url => $"{BaseURLManager.LorririaNotifications}/push-notification/api/device/{DeviceID}";

        /// <inheritdoc cref="BaseURLManager.Lorriria"/>
        public override string LogFriendlyUrl => $"{BaseURLManager.Lorriria}/api/device/<DeviceID>";

        /// <inheritdoc cref="HttpMethod.Delete"/>
        public override HttpMethod Method => HttpMethod.Delete;

        /// <inheritdoc />
        public override Dictionary<string, string> Headers => headers ?? (headers = new Dictionary<string, string>());

        /// <summary>The DeviceID of the App Instance. Needed to tell Lorriria which device to stop sending notifications to. <br/>
        /// Null if the User never signed in</summary>
        private string DeviceID => UserSession.GetUserSession()?.DeviceID;

        /// <summary>Tells the Lorriria Notification service to stop pushing notifications to this device</summary>
        /// <returns>A <see cref="BaseResponseString"/> where the string will contain the resulting body from Lorriria</returns>
        public static async Task<BaseResponseString> UnenrollForLorririaNotifications()
        {
            var response = await ServiceRequestHandler.MakeStringServiceCall(new LorririaUnenrollNotificationService());
            if (response.IsError)
            {
                Log.Error("UnenrollForLorririaNotifications Failed. Details: {@Details}", 
                    new {
                        message = response.ErrorMessage ?? "Error Message was null",
                        debuginfo = response.ErrorTextAdditional ?? "Error Text Additional was null"
                    });
            }

            return response;
        }
    }
}
