/*
 * Notification hub message kinds; None is 1, so a zero value matches no member.
 */
namespace NorveNex.Models.NotificationHub
{
    public enum MessageType
	{
		None = 1,
		ServiceStatus,
		EmailContention,
		RefillInProgress
	}
}
