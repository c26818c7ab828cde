// Stand-in for Plugin.Fingerprint: the app asks CrossFingerprint.Current; by default FingerprintImplementation offers no sensor, and the device sets Availability, Type and the Prompt that answers.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    // The values of these enums line up with Mobile.XamarinLib.LocalAuthentication, which casts between them.
    public enum FingerprintAvailability
    {
        Available,
        NoImplementation,
        NoApi,
        NoPermission,
        NoSensor,
        NoBiometric,
        Unknown,
        Denied
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    /// <summary>What the prompt shows.</summary>
    public class AuthenticationRequestConfiguration
    {
        public string Title { get; set; }
        public string Reason { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default(CancellationToken));
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken));
        Task<AuthenticationType> GetAuthenticationTypeAsync();
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static Func<Activity> activityResolver;

        /// <summary>What the app asks; the device may set up or replace it.</summary>
        public static IFingerprint Current { get; set; } = new FingerprintImplementation();

        /// <summary>Android: where to find the activity that shows the prompt.</summary>
        public static void SetCurrentActivityResolver(Func<Activity> resolver)
        {
            activityResolver = resolver;
        }

        /// <summary>False when a resolver was set and finds no activity to show the prompt in.</summary>
        internal static bool CanShowPrompt => activityResolver == null || activityResolver() != null;
    }

    public class FingerprintImplementation : IFingerprint
    {
        /// <summary>What the sensor offers; none by default.</summary>
        public FingerprintAvailability Availability { get; set; } = FingerprintAvailability.NoSensor;

        public AuthenticationType Type { get; set; } = AuthenticationType.None;

        /// <summary>The device's prompt: asked only while Availability is Available; unset, the prompt cannot be shown.</summary>
        public Func<AuthenticationRequestConfiguration, CancellationToken, Task<FingerprintAuthenticationResult>> Prompt { get; set; }

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(Availability);
        }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(Availability == FingerprintAvailability.Available);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default(CancellationToken))
        {
            return AuthenticateAsync(new AuthenticationRequestConfiguration { Reason = reason }, cancellationToken);
        }

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (Availability != FingerprintAvailability.Available || Prompt == null || !CrossFingerprint.CanShowPrompt)
            {
                return new FingerprintAuthenticationResult
                {
                    Status = FingerprintAuthenticationResultStatus.NotAvailable,
                    ErrorMessage = Availability == FingerprintAvailability.Available ? "There is no prompt to ask." : "Biometric authentication is not available: " + Availability
                };
            }
            return await Prompt(authRequestConfig, cancellationToken);
        }

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(Type);
        }
    }
}
