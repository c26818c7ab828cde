/*
 * Delivery channels numbered 1 to 6, with the same names and values as SourceType.
 */
namespace NorveNex.Models.Messaging
{
    public enum DeliveryMethodType
	{
		GardaDor = 1,
		NorveNexMobile,
		NorveNexWeb,
		SecureExchange,
		SMS,
		Voice
	}
}
