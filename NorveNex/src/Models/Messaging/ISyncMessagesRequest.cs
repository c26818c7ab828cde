/*
 * Contract for sending a patient message sync request and receiving the response.
 */
using System.Threading.Tasks;

namespace NorveNex.Models.Messaging
{
    public interface ISyncMessagesRequest
    {
        Task<SyncMessagesResponse> Send(SyncPatientMessagesRequestObject body);
    }
}
