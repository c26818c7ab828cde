/*
 * Response body for marking patient messages delivered, carrying a success flag.
 */
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
    public class UpdatePatientMessagesDeliveredResponse : BaseResponse
    {
        public bool Successful { get; set; }
    }
}
