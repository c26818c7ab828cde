/*
 * Message encodings; Ascii, valued 1, is the only member.
 */
namespace NorveNex.Models.Messaging
{
    public enum EncodingType
	{
		Ascii = 1
	}
}
