namespace NorveNex.Framework.Model.Patient
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum ConditionCodeType
    {
        FDB = 0,
        ICD9 = 1,
        ICD10 = 2
    }
}
