/*
 * Lists the sensor kinds that GetAuthenticationTypeAsync reports, matched to the plugin's values
 * by numeric position.
 */
namespace Mobile.XamarinLib.LocalAuthentication
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }
}
