namespace NorveNex.Framework.Model.General
{
    /// <summary>
    /// NOTE: This should not be confused with the DBPhoneType of the same name, which is deprecated.
    /// NOTE: Is actually backed by a tinyint in the database (dbo.GeneralPhoneType)
    /// </summary>
    public enum LocationQuariDorPhoneType
    {
        None = 0,
        Business = 1,
        Fax = 2,
        Refill = 3,
        Cell = 4,
        Pager = 5,
        Primary = 6,
        Other = 7,
        Modem = 8
    }
}
