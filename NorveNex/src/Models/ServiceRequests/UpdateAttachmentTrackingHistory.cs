/*
 * Reports attachment tracking items to the messaging service by POST. The list overload wraps the
 * items, the platform type and the session's device ID into an anonymous body. It sends that body
 * through ServiceRequestHandler.MakeServiceCall, using headers from a MessagingNorveNex built for
 * JWT authentication. The single-item overload wraps its item in a one-element list and delegates
 * to the list overload.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.UI.Messaging;
using NorveNex.Models.Security.User;
using Xamarin.Forms;
using NorveNex.Models.Headers;

namespace NorveNex.Models.ServiceRequests
{
    public class UpdateAttachmentTrackingHistory : BaseResponse
    {
        /// <summary>
        /// Success flag read from the reply, separate from the error fields inherited from
        /// BaseResponse.
        /// </summary>
        public bool Successful { get; set; }
    }

    public class UpdateAttachmentTrackingHistoryRequest : ServiceRequest
    {
        public override string Url
        {
            get => $"{MessagingNorveNex.BaseUrl}/UpdateAttachmentTrackingHistory";
        }

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method
        {
            get { return HttpMethod.Post; }
        }

        public override Dictionary<string, string> Headers
        {
            get
            {
                // A fresh JWT-authenticated header set is built on every read.
                var serviceHeaders = new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT);
                return serviceHeaders.Headers;
            }
        }

        public static async Task<UpdateAttachmentTrackingHistory> UpdateAttachmentTrackingHistory(List<UpdateAttachmentTrackingItem> attachmentTrackingList)
        {
            // Any runtime platform other than "Android" is sent as 3.
            int platform = Xamarin.Forms.Device.RuntimePlatform == "Android" ? 1 : 3; //3 for iOS, 1 for Android
            var lib = new
            {
                platformType = platform,
                deviceId = UserSession.GetUserSession().DeviceID,
                data = attachmentTrackingList
            };

            return await ServiceRequestHandler.MakeServiceCall<UpdateAttachmentTrackingHistory>(new UpdateAttachmentTrackingHistoryRequest(), lib);
        }

        public static async Task<UpdateAttachmentTrackingHistory> UpdateAttachmentTrackingHistory(UpdateAttachmentTrackingItem trackingItem)
        {
            return await UpdateAttachmentTrackingHistory(new List<UpdateAttachmentTrackingItem>() { trackingItem });
        }
    }
}
