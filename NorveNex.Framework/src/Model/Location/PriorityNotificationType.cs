namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.PriorityMessageNotification)
    /// </summary>
    public enum PriorityNotificationType
    {
        None = 0,
        WillCall = 1,
        Delivery = 2,
        Shipment = 3
    }
}
