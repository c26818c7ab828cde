namespace NorveNex.Framework.Model.General
{
    /// <summary>
    /// NOTE: This should not be confused with the DBPhoneType of the same name, which is deprecated.
    /// NOTE: Is actually backed by a tinyint in the database (dbo.PayerPhoneType)
    /// </summary>
    public enum PayerPhoneType
    {
        None = 0,
        Primary = 1,
        PrimaryFax = 2,
        HelpDesk = 3,
        Beeper = 4,
        Business = 5,
        Cell = 6,
        Fax = 7,
        Home = 8,
        Night = 9,
        Other = 10,
        Work = 11
    }
}
