/*
 * Lists whether biometric authentication can be used, and why not. Values come from a numeric cast
 * of the plugin's availability, so order matters.
 */
using Plugin.Fingerprint.Abstractions;

namespace Mobile.XamarinLib.LocalAuthentication
{
    public enum BiometricAvailability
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
}
