/*
 * Outcomes of a registration lookup, numbered 1 to 5.
 */
namespace NorveNex.Models.Registration
{
    public enum RegistrationLookupResponseType
	{
		UserFound = 1,
		UserNeedsToSelectLocation,
		UserNotFound,
		AccountAlreadyExists,
		LegacyAccountExists
	}
}
