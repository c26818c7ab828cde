namespace NorveNex.Framework.Model.Account
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum AccountType
    {
        Regular = 0,

        AppStore = 1,

        Admin = 2
    }
}
