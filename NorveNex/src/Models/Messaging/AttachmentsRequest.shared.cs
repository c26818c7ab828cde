/*
 * Fetches message attachments from the messaging service in batches and saves each one returned to
 * the cache. GetAttachmentsFor loads the given messages, sorts them newest first and gathers their
 * attachment IDs. It then passes the IDs ten at a time to GetAttachments, which posts them with a
 * density-scaled size and returns null if the call throws. Batches are awaited one after another,
 * so a failed batch is skipped while later ones still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorveNex.Models.ServiceRequests;
using Newtonsoft.Json;
using Xamarin.Essentials;
using NorveNex.Models.Headers;

namespace NorveNex.Models.Messaging
{
    public class AttachmentsRequest : ServiceRequest
    {
        const int BATCH_SIZE = 10;
        public override string Url => MessagingNorveNex.BaseUrl + "/GetAttachments";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;
        /// <summary>
        /// A new JWT-authenticated header set is built on every read.
        /// </summary>
        public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT).Headers;

        public async static Task<AttachmentsResponse> GetAttachments(List<string> attachmentIds, bool scaleImageToSize)
        {
            // Both size values scale with screen density; for example, a density of 2 gives 300
            // pixels.
            var body = new
            {
                extraPixelsX = DeviceDisplay.MainDisplayInfo.Density * 150,
                scaleImageToSize,
                attachmentIDList = attachmentIds,
                maxDimension = DeviceDisplay.MainDisplayInfo.Density * 150
            };
            var request = new AttachmentsRequest();
            try
            {
                return await ServiceRequestHandler.MakeServiceCall<AttachmentsResponse>(request, body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async static Task GetAttachmentsFor(List<string> messageIDList)
        {
            var messages = new List<Message>();
            foreach (var messageID in messageIDList)
            {
                var message = Message.GetMessage(messageID, true);
                if (message != null)
                {
                    messages.Add(message);
                }
            }
            // Stops early when none of the IDs resolved to a stored message, since there are then
            // no attachments to fetch.
            if (messages == null || messages.Count == 0)
            {
                return;
            }

            //ordered newest -> oldest
            var messagesOrdered = messages.OrderByDescending(m => m.SentOn).ToList();

            System.Console.WriteLine("messages sent on:");
            foreach (var mes in messagesOrdered)
            {
                System.Console.WriteLine(mes.SentOn);
            }


            //only download 10 at a time. depending on the number of messages
            //for each message we need to download the attachments

            //build list of attachments, and then grab them in batches

            var attachmentIds = new List<string>();
            // IDs keep the newest-first order, so attachments of recent messages are requested in
            // the earliest batches.
            foreach (var message in messagesOrdered)
            {
                foreach (var attach in message.Attachments)
                {
                    attachmentIds.Add(attach.AttachmentID.ToString());
                }
            }
            var startingIndexOfBatch = 0;

            while (startingIndexOfBatch < attachmentIds.Count)
             {
                var smallerAttachmentIdList = new List<string>();
                // For example, with 23 IDs the batches start at 0, 10 and 20; the last one takes
                // indices 20 to 22 because the bounds check skips 23 to 29.
                for (int i = startingIndexOfBatch; i < startingIndexOfBatch + BATCH_SIZE; i++)
                {
                    if (i < attachmentIds.Count)
                    {
                        smallerAttachmentIdList.Add(attachmentIds[i]);
                    }
                }

                startingIndexOfBatch += BATCH_SIZE;

                var attachmentsResponse = await GetAttachments(smallerAttachmentIdList, true);

                // A null response or missing list skips saving for this batch only.
                if (attachmentsResponse?.Attachments != null)
                {
                    foreach (var attachment in attachmentsResponse.Attachments)
                    {
                        attachment.SaveToCache();
                    }
                }
            }
        }
    }
}
