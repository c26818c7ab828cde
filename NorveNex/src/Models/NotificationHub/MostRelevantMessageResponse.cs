using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.NotificationHub
{
    /// <summary>
    /// The one message the Home dashboard should show now (refills in progress, a service notice, or none),
    /// with its action's text and payload.
    /// </summary>
    public class MostRelevantMessageResponse : BaseResponse
    {
        public MessageType MessageType { get; set; } = MessageType.None;

        public string Message { get; set; }

        public string ActionText { get; set; }

        public string ActionPayload { get; set; }
    }
}
