/*
 * Posts the IDs of a list of messages to the messaging service's
 * GetMessageBodyForUnsupportedMessages endpoint with JWT headers. It then writes each body the
 * service returns onto the matching stored Message inside a single Realm write.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.Messaging
{
    public class MessageBodyForUnsupportedMessagesRequest : ServiceRequest
    {
        public override string Url => MessagingNorveNex.BaseUrl + "/GetMessageBodyForUnsupportedMessages";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// A new MessagingNorveNex with JWT authentication is built on each read, so the headers
        /// are taken from that object at call time.
        /// </summary>
        public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT).Headers;

        public static async Task<MessageBodyForUnsupportedMessagesResponse> GetMessageBodyForUnsupportedMessages(IList<Message> messages)
        {
            var messageIds = new List<string>();

            foreach(var item in messages)
            {
                messageIds.Add(item.MessageID.ToString());
            }

            // This anonymous object is sent as the request body, with one MessageIDs list of ID
            // strings in input order.
            var bodyParameters = new
            {
                MessageIDs = messageIds
            };

            return await ServiceRequestHandler.MakeServiceCall<MessageBodyForUnsupportedMessagesResponse>(new MessageBodyForUnsupportedMessagesRequest(), bodyParameters);
        }


        public static async Task DownloadMessageBodyForUnsupportedMessages(IList<Message> messages)
        {
            // An empty list returns before any network call or Realm write.
            if (messages.Count == 0)
                return;

            var unsupportedResponse = await GetMessageBodyForUnsupportedMessages(messages);

            RealmManager.Write(() =>
            {
                foreach (var unsupportedMessage in unsupportedResponse.UnsupportedMessages)
                {
                    // A returned ID with no stored Message is skipped rather than created, and the
                    // rest of the batch still updates.
                    var message = RealmManager.Find<Message>(unsupportedMessage.MessageID);
                    if (message == null)
                        continue;
                    message.Body = unsupportedMessage.MessageBody;
                }
            });
        }
    }
}
