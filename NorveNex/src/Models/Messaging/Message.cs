/*
 * Maps a message to Realm by keeping GUIDs as strings and enums as nullable ints behind [Ignored]
 * typed properties. It also offers static lookups, which read every stored message and filter in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Locations;
using Realms;

namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// A secure message between a patient and the pharmacy, as the message sync returns it and as the app
    /// keeps it in Realm. IDs come from the endpoint as GUIDs and are kept as strings, as in User.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Message : RealmObject
    {
        /// <summary>
        /// Reads back null when the stored string is null or not a GUID; setting null stores null.
        /// </summary>
        [Ignored]
        public Guid? MessageID
        {
            get => Guid.TryParse(MessageIDString, out Guid id) ? id : (Guid?)null;
            set => MessageIDString = value?.ToString();
        }

        /// <summary>
        /// Primary key, so GetMessage finds a message by this string.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        string MessageIDString { get; set; }

        [Ignored]
        public Guid? SourceMessageID
        {
            get => Guid.TryParse(SourceMessageIDString, out Guid id) ? id : (Guid?)null;
            set => SourceMessageIDString = value?.ToString();
        }

        [Preserve]
        string SourceMessageIDString { get; set; }

        [Ignored]
        public Guid? FileGroupID
        {
            get => Guid.TryParse(FileGroupIDString, out Guid id) ? id : (Guid?)null;
            set => FileGroupIDString = value?.ToString();
        }

        [Preserve]
        string FileGroupIDString { get; set; }

        public string Body { get; set; }

        public string SmsMessageID { get; set; }

        public bool TrackDelivery { get; set; }

        public bool TrackReading { get; set; }

        public bool IsSupported { get; set; } = true;

        public DateTimeOffset? SentOn { get; set; }

        public DateTimeOffset? ReceivedOnServer { get; set; }

        public DateTimeOffset? ExternalReceivedOn { get; set; }

        /// <summary>
        /// The enum is stored as its int value; a stored value that matches no member still casts
        /// back to that number.
        /// </summary>
        [Ignored]
        public MessageType? Type { get => (MessageType?)TypeValue; set => TypeValue = (int?)value; }

        [Preserve]
        int? TypeValue { get; set; }

        [Ignored]
        public SourceType? SourceType { get => (SourceType?)SourceTypeValue; set => SourceTypeValue = (int?)value; }

        [Preserve]
        int? SourceTypeValue { get; set; }

        [Ignored]
        public BodyType? BodyType { get => (BodyType?)BodyTypeValue; set => BodyTypeValue = (int?)value; }

        [Preserve]
        int? BodyTypeValue { get; set; }

        [Ignored]
        public EncodingType? EncodingType { get => (EncodingType?)EncodingTypeValue; set => EncodingTypeValue = (int?)value; }

        [Preserve]
        int? EncodingTypeValue { get; set; }

        [Ignored]
        public DeliveryMethodType? DeliveryMethodType { get => (DeliveryMethodType?)DeliveryMethodTypeValue; set => DeliveryMethodTypeValue = (int?)value; }

        [Preserve]
        int? DeliveryMethodTypeValue { get; set; }

        [Ignored]
        public StatusType? StatusType { get => (StatusType?)StatusTypeValue; set => StatusTypeValue = (int?)value; }

        [Preserve]
        int? StatusTypeValue { get; set; }

        public User Sender { get; set; }

        /// <summary>
        /// Getter-only Realm lists, filled by adding items.
        /// </summary>
        public IList<User> Recipients { get; }

        public IList<User> MessageAboutUsers { get; }

        public IList<Attachment> Attachments { get; }

        public IList<StatusHistory> StatusHistory { get; }

        /// <summary>
        /// A null or empty ID returns null without touching Realm; otherwise the lookup is by
        /// primary key.
        /// </summary>
        public static Message GetMessage(string messageID, bool inWriteTransaction)
        {
            if (string.IsNullOrEmpty(messageID))
                return null;

            return RealmManager.Find<Message>(messageID);
        }

        /// <summary>
        /// Messages from the pharmacy that the patient has not read yet.
        /// </summary>
        public static IEnumerable<Message> GetPatientUnreadMessages()
        {
            // A message counts when it is not from the mobile app and its status is not Read; a
            // null SourceType or StatusType also passes.
            return RealmManager.All<Message>().ToList()
                .Where(m => m.SourceType != Messaging.SourceType.NorveNexMobile && m.StatusType != Messaging.StatusType.Read);
        }

        public static IEnumerable<Message> GetPatientUnreadMessagesForLocation(Location location)
        {
            // dei is null when location is null or its identifier is not a GUID. The filter keeps
            // messages about any user whose DataExchangeIdentifierID equals dei.
            var dei = location?.DataExchangeIdentifierGuid;
            return GetPatientUnreadMessages().Where(m => m.MessageAboutUsers.Any(u => u.DataExchangeIdentifierID == dei));
        }
    }
}
