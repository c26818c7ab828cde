using Android.Views;
using NorveNex.DependencyServices;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Sets or clears the window's secure flag, which keeps the app's screen out of screenshots and the recent-apps view.</summary>
    public class SecureFlag : ISecureFlag
    {
        public void SetSecureFlag(bool flag)
        {
            var window = MainActivity.Instance?.Window;
            if (flag)
                window?.AddFlags(WindowManagerFlags.Secure);
            else
                window?.ClearFlags(WindowManagerFlags.Secure);
        }
    }
}
