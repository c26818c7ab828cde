/*
 * Device lock methods; numbering starts at 1, so Face is 2 and PasscodeOnly 4.
 */
namespace NorveNex.Models.Device
{
    public enum DeviceSecurityMethod
	{
		None = 1,
		Face,
		Fingerprint,
		PasscodeOnly,
	}
}
