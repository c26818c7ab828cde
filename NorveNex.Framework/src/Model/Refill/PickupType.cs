/*
 * Fulfillment methods numbered 1 to 3: pickup, delivery or mail; the value 0 is unnamed.
 */
using NorveNex.Framework.Attributes;

namespace NorveNex.Framework.Model.Refill
{
    public enum PickupType
    {
        Pickup = 1,
        Delivery = 2,
        Mail = 3
    }
}
