using System;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.ServiceStatus
{
    /// <summary>
    /// The services' state (available, maintenance ...) with its date and the message shown to the user.
    /// </summary>
    public class ServiceStatusResponse : BaseResponse
    {
        public StatusType Status { get; set; }

        public DateTime? StatusDate { get; set; }

        public string StatusMessage { get; set; }
    }
}
