/*
 * Contract for asking the service for its current status and returning that response.
 */
using System.Threading.Tasks;

namespace NorveNex.ServiceRequests.ServiceStatus
{
    public interface IServiceStatusRequest
    {
        Task<NorveNex.Models.ServiceStatus.ServiceStatusResponse> SendServiceStatusRequest();

    }
}
