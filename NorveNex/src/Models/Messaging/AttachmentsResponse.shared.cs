/*
 * Holds the attachments from a GetAttachments call; the list may be null.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
    public class AttachmentsResponse : BaseResponse
    {
        public IList<Attachment> Attachments { get; set; }

        public AttachmentsResponse() { }
    }
}
