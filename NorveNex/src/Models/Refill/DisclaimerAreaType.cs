/*
 * Disclaimer areas numbered from 1, some with a separate Mobile variant.
 */
namespace NorveNex.Models.Refill
{
    public enum DisclaimerAreaType
    {
        General = 1,
        Refills,
        RefillsMobile,
        DeviceAuthorization,
        DeviceAuthorizationMobile,
    }
}
