/*
 * Attachment actions: Opened is 1 and Shared is 2.
 */
namespace NorveNex.UI.Messaging
{
	public enum AttachmentActionType
	{	
		Opened = 1,
		Shared = 2
	}
}
