namespace NorveNex.Framework.Model.Patient
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum PayMethodType
    {
        Cash = 1,
        ThirdParty = 2,
        ARAccount = 3,
        Facility = 4
    }
}
