/*
 * The top-level payload posted to CreatePatientMessage: a validation flag plus the message.
 */
namespace NorveNex.Models.Messaging
{
    public class CPMRequestBody
    {
        public bool ShowValidationErrors { get; set; }
        public CPMMessage Message { get; set; }
    }
}
