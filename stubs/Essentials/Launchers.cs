// Stand-in for Xamarin.Essentials: Launcher, Sms and WebAuthenticator show on DeviceScreen what the phone would open; Geocoding asks the back end's stand-in (the phone's maps service); Clipboard in memory, Vibration silent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The phone has a browser, dialer, mail, messaging and maps app, and nothing else.</summary>
        static readonly string[] handledSchemes = { "http", "https", "tel", "mailto", "sms", "geo" };

        public static Task<bool> CanOpenAsync(string uri) => CanOpenAsync(new Uri(uri));

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(handledSchemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase));

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            DeviceScreen.Show("[open] " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients?.ToList() ?? new List<string>();
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            DeviceScreen.Show($"[sms] to {string.Join(", ", message.Recipients)}" + (string.IsNullOrEmpty(message.Body) ? "" : " body " + message.Body));
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }

        public Uri CallbackUrl { get; set; }

        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    public class WebAuthenticatorResult
    {
        /// <summary>Reads the parameters of the redirect the browser ended on (query and fragment).</summary>
        public WebAuthenticatorResult(Uri callbackUri)
        {
            foreach (var part in (callbackUri.Query.TrimStart('?') + "&" + callbackUri.Fragment.TrimStart('#')).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split(new[] { '=' }, 2);
                Properties[Uri.UnescapeDataString(pair[0])] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public static class WebAuthenticator
    {
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options)
        {
            DeviceScreen.Show("[browser] " + options.Url.OriginalString);
            return await DeviceScreen.Authenticate(options.Url, options.CallbackUrl);
        }
    }

    public static class Geocoding
    {
        /// <summary>The phone's maps service is the back end's stand-in (/maps/geocode under NORVENEX_BASE_URL); without one no address resolves.</summary>
        public static async Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var baseUrl = Environment.GetEnvironmentVariable("NORVENEX_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl))
                return Enumerable.Empty<Location>();
            using (var http = new System.Net.Http.HttpClient())
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Location>>(await http.GetStringAsync(baseUrl.TrimEnd('/') + "/maps/geocode?address=" + Uri.EscapeDataString(address)));
        }

        /// <summary>Nested, so that "using Xamarin.Essentials" never hides the app's own Location model.</summary>
        public class Location
        {
            public double Latitude { get; set; }

            public double Longitude { get; set; }
        }
    }

    /// <summary>The phone's clipboard, in memory.</summary>
    public static class Clipboard
    {
        static string text;

        public static Task<string> GetTextAsync() => Task.FromResult(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate()
        {
        }
    }
}
