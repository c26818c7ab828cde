// Stand-in for Xamarin.Essentials: where the device program sees what the phone would open and answers the sign-in browser.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class DeviceScreen
    {
        /// <summary>Gets one line per thing the phone would open, e.g. "[open] tel:5551234567".</summary>
        public static Action<string> Show = Console.WriteLine;

        /// <summary>Plays the browser for WebAuthenticator: (start URL, callback URL) to the redirect's result. By default the user closes it.</summary>
        public static Func<Uri, Uri, Task<WebAuthenticatorResult>> Authenticate = (url, callbackUrl) => throw new TaskCanceledException();
    }
}
