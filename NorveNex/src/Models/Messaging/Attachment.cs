using System;
using Realms;
using NorveNex.Models.Security;

namespace NorveNex.Models.Messaging
{
    public class Attachment : RealmObject
    {
        public const string ATTACHMENT_DIRECTORY = "Attachments/";

        /// <summary>
        /// Gets or sets the attachment unique identifier.
        /// </summary>
        /// <value>
        /// The attachment identifier.
        /// </value>
        [Ignored]
        public Guid AttachmentID
        {
            get => _attachmentID ?? (_attachmentID = Guid.Parse(AttachmentIDString)).Value;
            set
            {
                AttachmentIDString = value.ToString();
                _attachmentID = value;
            }
        }

        [Ignored]
        private Guid? _attachmentID { get; set; }

        [PrimaryKey]
        [Preserve]
        private string AttachmentIDString { get; set; }

        /// <summary>
        /// Gets or sets the name of the attachment file with extension (e.g. sample.pdf, xyz.jpg).
        /// </summary>
        /// <value>
        /// The file name of the attachment.
        /// </value>
        [Preserve]
        public string AttachmentFileName { get; set; }

        /// <summary>
        /// Gets or sets the attachment byte array.
        /// </summary>
        /// <value>
        /// The attachment bytes.
        /// </value>
        [Ignored]
        public string AttachmentBytes { get; set; }

        /// <summary>
        /// Gets or sets the attachment content type.
        /// </summary>
        /// <value>
        /// The type of the attachment.
        /// </value>
        [Ignored]
        public AttachmentType? AttachmentType
        {
            get => (AttachmentTypeValue.HasValue) 
                ? (AttachmentType?) ((AttachmentType)AttachmentTypeValue.Value) 
                : null;
            set => AttachmentTypeValue = value == null ? null : (int?)((int)(AttachmentType)value);
        }

        [Preserve]
        private int? AttachmentTypeValue { get; set; }

        public void SaveToCache()
        {
            Attachment.SaveAttachmentToCache(AttachmentID, (AttachmentType?)AttachmentType ?? NorveNex.Models.Messaging.AttachmentType.Unknown, Convert.FromBase64String(this.AttachmentBytes));
        }

        public string GetPath()
        {
            return Attachment.GetPathForAttachment(AttachmentID, AttachmentType ?? NorveNex.Models.Messaging.AttachmentType.Unknown);
        }

        public static void DeleteAttachmentsFromDisk()
        {
            try
            {
                NorveNex.Models.Security.FileHandler.DeleteFolder(ATTACHMENT_DIRECTORY, NorveNex.Models.Security.FileHandler.FileLocation.Temp, true);
            }
            catch
            {
                // safe to ignore
            }
        }

        private static string GetRelativePathForAttachment(Guid AttachmentID, AttachmentType type)
        {
            return ATTACHMENT_DIRECTORY + AttachmentID.ToString() + "." + type.ToString();
        }

        public static void SaveAttachmentToCache(Guid AttachmentID, AttachmentType type, byte[] bytes)
        {
            try
            {
                NorveNex.Models.Security.FileHandler.SaveAndEncrypt(GetRelativePathForAttachment(AttachmentID, type), bytes, NorveNex.Models.Security.FileHandler.FileLocation.Temp);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occurred while saving to file: " + ex.Message);
                return;
            }
        }

        public static string GetPathForAttachment(Guid AttachmentID, AttachmentType type)
        {
            return NorveNex.Models.Security.FileHandler.GetFullPathForFile(GetRelativePathForAttachment(AttachmentID, type), FileHandler.FileLocation.Temp);
        }
    }
}
