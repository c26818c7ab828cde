namespace NorveNex.Framework.Model.Account
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum PharmacyFinderRoleType
    {
        Public = 1,

        PharmacyUser = 2,

        PharmacyAdmin = 3,

        NorveNexUser = 4,

        NorveNexAdmin = 5,

        TradeShowApproval = 6
    }
}
