/*
 * Message origin channels numbered 1 to 6, matching DeliveryMethodType member for member.
 */
namespace NorveNex.Models.Messaging
{
    public enum SourceType
	{
		GardaDor = 1,
		NorveNexMobile,
		NorveNexWeb,
		SecureExchange,
		SMS,
		Voice
	}
}
