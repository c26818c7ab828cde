/*
 * Channels for sending a validation code; values start at 1, so zero matches neither.
 */
using Newtonsoft.Json;

namespace NorveNex.ServiceRequests.Registration.ValidationCode
{
    public enum ContactPreference
    {
        SMSPhone = 1,
        Email = 2,
    }
}
