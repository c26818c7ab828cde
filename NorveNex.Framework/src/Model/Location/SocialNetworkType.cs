using NorveNex.Framework.Attributes;

namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum SocialNetworkType
    {
        None = 0,
        Facebook = 1,
        Twitter = 2,
        Google = 3,
        LinkedIn = 4,
        Instagram = 5,
        Pinterest = 6,
    }
}
