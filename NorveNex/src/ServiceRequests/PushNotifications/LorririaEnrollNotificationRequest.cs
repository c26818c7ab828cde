/*
 * Registers this device with the Lorriria push-notification service through a POST. The device ID
 * comes from the user session, the name and platform come from DeviceInformation, and the token
 * comes from NotificationServiceToken. The call is made only when a token is present, and failures
 * are logged before the response is returned.
 */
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
    public class LorririaEnrollNotificationRequest : ServiceRequest
    {
        /// <summary>
        /// Headers turns this into one empty dictionary on first read. Unlike the NorveNex
        /// requests, it does not copy the ServicesNorveNex headers.
        /// </summary>
        private Dictionary<string, string> headers;

        /// <inheritdoc cref="BaseURLManager.LorririaNotifications"/>
        public override string Url => BaseURLManager.LorririaNotifications + "/push-notification/api/device";

        /// <inheritdoc cref="BaseURLManager.LorririaNotifications"/>
        public override string LogFriendlyUrl => Url;

        /// <inheritdoc cref="HttpMethod.Post"/>
        /// <remarks>Enroll uses POST</remarks>
        public override HttpMethod Method => HttpMethod.Post;

        /// <inheritdoc />
        public override Dictionary<string, string> Headers => headers ?? (headers = new Dictionary<string, string>());

        public static async Task<LorririaEnrollNotificationResponse> EnrollForLorririaNotifications()
        {
            // The lowercase names match the properties of LorririaEnrollNotificationResponse.
            // deviceId is null when there is no user session.
            var body = new
            {
                deviceId = UserSession.GetUserSession()?.DeviceID,
                deviceName = DeviceInformation.Instance.DeviceName,
                platform = DeviceInformation.Instance.DeviceSystemName,
                remoteNotificationToken = NotificationServiceToken.CurrentToken
            };

            // When the token is null or empty, no call is made.
            if (!string.IsNullOrEmpty(body.remoteNotificationToken))
            {
                var response = await ServiceRequestHandler.MakeServiceCall<LorririaEnrollNotificationResponse>(
                    new LorririaEnrollNotificationRequest(),
                    body);

                if (response.IsError)
                {
                    // The {@Details} placeholder makes Serilog log the properties of the anonymous
                    // object. Null messages are replaced with fixed text, so each field still logs
                    // a value.
                    Log.Error("EnrollForLorririaNotifications Failed. Details: {@Details}",
                        new {
                            message = response.ErrorMessage ?? "Error Message was null",
                            debuginfo = response.ErrorTextAdditional ?? "Error Text Additional was null"
                        });
                }

                return response;
            }

            // This response is built locally, with only ErrorTextAdditional set, because the
            // service was never called.
            return new LorririaEnrollNotificationResponse
            {
                ErrorTextAdditional = "Lorriria Notification Enrollment not attempted due to RemoteNotificationToken being null."
            };
        }
    }
}
