namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database (dbo.LocationHoursTypeID)
    /// </summary>
    public enum LocationHoursType
    {
        Normal = 1,
        Exception = 2
    }
}
