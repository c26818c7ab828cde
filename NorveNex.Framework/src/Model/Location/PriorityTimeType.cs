namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.PriorityMessageTimeType)
    /// </summary>
    public enum PriorityTimeType
    {
        Minutes = 0,
        TimeOfDay = 1
    }
}
