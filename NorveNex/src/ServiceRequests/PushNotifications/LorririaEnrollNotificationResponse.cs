using System;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.PushNotifications
{
    /// <summary>Stores the result of a <see cref="LorririaEnrollNotificationRequest"/></summary>
    public class LorririaEnrollNotificationResponse : BaseResponse
    {
        /// <summary>A GUID to uniquely identify the device, since each user could have multiple devices registered</summary>
        public string deviceId { get; set; }
        /// <summary>the ExternalID of the Person the PushNotifications are intended for</summary>
        public string userId { get; set; }
        /// <summary>The name of the device this app instance is running on</summary>
        public string deviceName { get; set; }
        /// <summary>The OS of the device this app instance is running on</summary>
        public string platform { get; set; }
        /// <summary>The Service token we receive to register with the Notification service</summary>
        public string remoteNotificationToken { get; set; }
        public DateTime registrationTimestamp { get; set; }
        public DateTime lastActiveTimestamp { get; set; }
    }
}
