
/*
 * Carries one attachment of a CPMMessage: an optional type, the file name and the content as a
 * string.
 */
namespace NorveNex.Models.Messaging
{
    public class CPMAttachment
    {
        public AttachmentType? AttachmentType { get; set; }
        public string AttachmentFileName { get; set; }
        public string AttachmentBytes { get; set; }
    }
}
