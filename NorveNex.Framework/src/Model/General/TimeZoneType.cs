namespace NorveNex.Framework.Model.General
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum TimeZoneType
    {
        PuertoRico = 1,
        Eastern = 2,
        Central = 3,
        Mountain = 4,
        Pacific = 5,
        Hawaii = 6,
        Alaska = 7,
        Guam = 8
    }
}
