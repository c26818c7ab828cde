namespace NorveNex.Framework.Model.Refill
{
    /// <summary>
    /// Represents the state of the Refill Renew flag
    /// </summary>
    public enum AutoRefillRenew
    {
        Enabled = 1,
        Disabled = 2
    }
}
