namespace NorveNex.Framework.Model.Refill
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.RequestStatusType)
    /// </summary>
    public enum RequestStatusType
    {
        Refill = 1,
        Renewal = 2
    }
}
