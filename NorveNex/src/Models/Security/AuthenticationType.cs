namespace NorveNex.Models.Security
{
    public enum AuthenticationType
    {
        BioAuthentication = 0,
        Pin = 1,
        None = 2, //For scenarios where looking up the AuthenticationType requires this type
        NotSet = 3
    }
}
