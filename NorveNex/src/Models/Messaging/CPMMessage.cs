/*
 * Plain data for a message, with recipients, attachments, sender, device information and delivery
 * flags, and no behaviour of its own. Unlike Message, its enums are not nullable except BodyType,
 * and SentOn is a DateTime rather than a DateTimeOffset.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Models.Messaging
{
    public class CPMMessage
    {
        public MessageType Type { get; set; }
        public SourceType SourceType { get; set; }
        public List<CPMRecipients> Recipients { get; set; }
        public List<CPMAttachment> Attachments { get; set; }
        public CPMSenderDeviceInformation SenderDeviceInformation { get; set; }
        public string Body { get; set; }
        public Guid? SourceMessageID { get; set; }
        public DeliveryMethodType DeliveryMethodType { get; set; }
        public BodyType? BodyType { get; set; }
        public List<CPMPerson> MessageAboutUsers { get; set; }
        public CPMPerson Sender { get; set; }
        public EncodingType EncodingType { get; set; }
        public bool TrackDelivery { get; set; }
        public DateTime SentOn { get; set; }
        public StatusType StatusType { get; set; }
        public bool TrackReading { get; set; }
    }
}
