/*
 * Lists the outcomes of an authentication attempt. Plugin statuses are cast into it by number, so
 * member order decides the mapping.
 */
namespace Mobile.XamarinLib.LocalAuthentication
{
    public enum AuthenticationResultStatus
    {
        /// <summary>
        /// Unknown is value 0, so it is what an unset Status holds.
        /// </summary>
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
}
