namespace NorveNex.Framework.Model.General
{
    /// <summary>
    /// NOTE: This should not be confused with the DBPhoneType of the same name, which is deprecated.
    /// NOTE: Is actually backed by a tinyint in the database (dbo.GeneralPhoneType)
    /// </summary>
    public enum GeneralPhoneType
    {
        None = 0,
        Primary = 1,
        PrimaryFax = 2,
        Cell = 3,
        Business = 4,
        Beeper = 5,
        Fax = 6,
        Home = 7,
        Night = 8,
        Other = 9,
        Refill = 10,
        Work = 11
    };
}
