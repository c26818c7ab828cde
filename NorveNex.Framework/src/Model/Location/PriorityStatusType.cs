namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.PriorityMessageStatus)
    /// </summary>
    public enum PriorityStatusType
    {
        Active = 1,
        Inactive = 2
    }
}
