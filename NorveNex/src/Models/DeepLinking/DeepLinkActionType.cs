/*
 * Deep link target kinds numbered from 0, with Unknown last at 6.
 */
namespace NorveNex.Models.DeepLinking
{
    public enum DeepLinkActionType
	{
		Registration = 0,
		Messaging = 1,
		Refill = 2,
		Profile = 3,
		Reminder = 4,
		Validate = 5,
		Unknown = 6
	}
}
