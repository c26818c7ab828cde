/*
 * Message body kinds; Unknown shares 0 with None, and RawMessage shares 2 with PlainText.
 */
namespace NorveNex.Models.Messaging
{
    public enum BodyType
	{
		None = 0,
		PlainText = 2,
		Unknown = None,
		RawMessage = PlainText
	}
}
