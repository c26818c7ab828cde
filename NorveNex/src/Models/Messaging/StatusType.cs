/*
 * Message states numbered 1 to 5, with members in alphabetical order.
 */
namespace NorveNex.Models.Messaging
{
    public enum StatusType
	{
		Delivered = 1,
		Errored,
		PendingTransmission,
		Read,
		Transmitted
	}
}
