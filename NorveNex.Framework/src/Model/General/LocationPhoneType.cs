namespace NorveNex.Framework.Model.General
{
    /// <summary>
    /// NOTE: This should not be confused with the DBPhoneType of the same name, which is deprecated.
    /// NOTE: Is actually backed by a tinyint in the database (dbo.LocationPhoneTypeID)
    /// </summary>
    public enum LocationPhoneType
    {
        None = 0,
        Primary = 1,
        PrimaryFax = 2,
        PrescriberLine = 3,
        Business = 4,
        Cell = 5,
        Fax = 6,
        Other = 7,
        Pager = 8,
        Refill = 9
    }
}
