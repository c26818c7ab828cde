/*
 * Holds the outcome of one authentication attempt as a status plus an optional error message. It
 * can be built empty or from the plugin's result.
 */
using System;

namespace Mobile.XamarinLib.LocalAuthentication
{
    public class AuthenticationResult
    {
        /// <summary>
        /// This is true only for Succeeded. Unknown, which is the default of a new instance, counts
        /// as not authenticated.
        /// </summary>
        public bool Authenticated => Status == AuthenticationResultStatus.Succeeded;

        public AuthenticationResultStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        public AuthenticationResult()
        {
        }

        public AuthenticationResult(Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResult result)
        {
            // The status is cast by number, so it depends on AuthenticationResultStatus keeping
            // the plugin's order.
            Status = (AuthenticationResultStatus)result.Status;
            ErrorMessage = result.ErrorMessage;
        }

        public override string ToString()
        {
            // For example, Failed with the message "x" gives "Failed - x", while a null or
            // whitespace message gives just "Failed".
            return $"{Status.ToString()}{(String.IsNullOrWhiteSpace(ErrorMessage) ? "" : $" - {ErrorMessage}")}";
        }
    }
}
