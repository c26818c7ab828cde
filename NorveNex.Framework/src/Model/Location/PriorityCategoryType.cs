namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.PriorityMessageCategory).  Do not remove any existing identifiers!
    /// </summary>
    public enum PriorityCategoryType
    {
        Waiting = 1,
        Returning = 2,
        Delivery = 3,
        Shipment = 4,
        SpecialHandling = 5,
        DriveThru = 6,
        Unknown = 7,
        PartnerNetwork = 8
    }
}
