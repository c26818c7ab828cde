/*
 * Pickup timing choices numbered 1 to 4; the default value 0 names none of them.
 */
namespace NorveNex.Framework.Model.Refill
{
    public enum PickupTimeType
    {
        AsSoonAsPossible = 1,
        LaterToday = 2,
        Tomorrow = 3,
        Later = 4
    }
}
