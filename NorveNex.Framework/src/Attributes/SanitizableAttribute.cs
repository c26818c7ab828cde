namespace NorveNex.Framework.Attributes
{
    /// <summary>
    /// Used to tag properties as being sanitize the data before inserting
    /// into the database
    /// </summary>
    public class SanitizableAttribute : System.Attribute
    {
    }
}
