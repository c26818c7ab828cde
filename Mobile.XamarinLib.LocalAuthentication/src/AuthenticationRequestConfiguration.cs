/*
 * Carries the title and reason for a biometric prompt, and Convert copies both into the
 * fingerprint plugin's request type of the same name.
 */
namespace Mobile.XamarinLib.LocalAuthentication
{
    public class AuthenticationRequestConfiguration
    {
        public string Title { get; set; }

        public string Reason { get; set; }

        public Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration Convert()
        {
            return new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration
            {
                Title = Title,
                Reason = Reason
            };
        }
    }
}
