/*
 * Contact choices for validation codes: SMSPhone is 1 and Email is 2.
 */
namespace NorveNex.Models.ServiceRequests.ValidationCode
{
    public enum ContactPreference
	{
		SMSPhone = 1,
		Email
	}
}
