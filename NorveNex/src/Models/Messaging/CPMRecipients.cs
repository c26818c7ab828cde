/*
 * Names one message recipient, with its identifier held as a string.
 */
namespace NorveNex.Models.Messaging
{
    public class CPMRecipients
    {
        public string DisplayName { get; set; }
        public string DataExchangeIdentifierID { get; set; }
    }
}
