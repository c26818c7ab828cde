/*
 * Enabled is 1 and Disabled is 2, so the default value 0 names neither.
 */
namespace NorveNex.Framework.Model.Refill
{
    public enum PaymentOptions
    {
        Enabled = 1,
        Disabled = 2
    }
}
