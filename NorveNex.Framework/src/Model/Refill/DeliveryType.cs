namespace NorveNex.Framework.Model.Refill
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database - reference dbo.DeliveryType
    /// </summary>
    public enum DeliveryType
    {
        NoDeliveryAvailable = 0,
        DeliveryAvailable = 1
    }
}
