/*
 * Contract for marking as delivered the messages that were added or updated, returning the
 * service's response.
 */
using NorveNex.Models.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorveNex.Models.Messaging
{
    public interface IUpdatePatientMessagesDeliveredRequest
    {
        Task<UpdatePatientMessagesDeliveredResponse> UpdatePatientMessagesDelivered(List<MessageInfo> messagesThatWereAddedOrUpdated);
    }
}
