using Android.Content;
using NorveNex.Models.Device;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Opens the system settings page of this app (permissions, notifications, biometrics).</summary>
    public class DeviceUtilities : IDeviceUtilities
    {
        public void GoToDeviceSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + MainActivity.Instance.PackageName));
            MainActivity.Instance.StartActivity(intent);
        }
    }
}
