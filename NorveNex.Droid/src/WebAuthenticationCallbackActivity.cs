/*
 * Receives the browser redirect for norvenexauth links under /login and lets the
 * Xamarin.Essentials WebAuthenticator finish the waiting sign-in. It is exported so the browser
 * can start it.
 */
using Android.App;
using Xamarin.Essentials;

namespace NorveNex.Droid
{
    [Activity(Label = "NorveNex", Exported = true)]

    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
                DataScheme = "norvenexauth",
                DataPathPrefix = "/login",
                AutoVerify = true)]
    public class WebAuthenticationCallbackActivity : WebAuthenticatorCallbackActivity
    {
    }
}
