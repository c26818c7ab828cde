/*
 * Exposes the Plugin.Fingerprint cross-platform implementation through static methods that return
 * this library's own types. Each method awaits CrossFingerprint.Current and then converts what it
 * gets back. Enum values are cast by their numeric value, and plugin results are copied into a new
 * AuthenticationResult. No state is kept here, so each call goes straight to the plugin.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.XamarinLib.LocalAuthentication
{
    public static class Authentication
    {
        public static async Task<BiometricAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
        {
            var availability = await Plugin.Fingerprint.CrossFingerprint.Current.GetAvailabilityAsync(allowAlternativeAuthentication).ConfigureAwait(true);

            // The cast maps by underlying number, so the member order of BiometricAvailability has
            // to line up with the plugin's availability enum. A value outside the declared range
            // becomes an unnamed enum value rather than throwing.
            return (BiometricAvailability)availability;
        }

        public static async Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(allowAlternativeAuthentication);
        }

        public static async Task<AuthenticationResult> AuthenticateAsync(string reason, CancellationToken token = default(CancellationToken))
        {
            var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(reason, token);

            // The plugin result is copied field by field, so later changes to the returned object
            // do not affect it.
            return new AuthenticationResult(result);
        }

        public static async Task<AuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(authRequestConfig.Convert(), cancellationToken);

            return new AuthenticationResult(result);
        }

        public static async Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            var authType = await Plugin.Fingerprint.CrossFingerprint.Current.GetAuthenticationTypeAsync();

            // This uses the same numeric cast, so AuthenticationType member order must follow the
            // plugin's type values.
            return (AuthenticationType)authType;
        }
    }
}
