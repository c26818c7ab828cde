/*
 * Enumerates prescription refill statuses; InProgress has value zero, so it is the default.
 */
namespace NorveNex.Models.Medication
{
    public enum RefillStatusKeyType
    {
        InProgress,
        Available,
        NoRefillsRemaining,
        TooSoon,
        MaybeTooSoon,
        Expired,
        Discontinued,
        AutomaticRefill,
        OnHold
    }
}
