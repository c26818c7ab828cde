namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.CentralOfficeLocationType)
    /// </summary>
    public enum CentralOfficeLocationType
    {
        None = 0,
        Central = 1,
        Store = 2
    }
}
