/*
 * Opens the device's map app searching for the given address, city and state, using a geo: URI on
 * Android and a maps.apple.com URL on every other platform.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.Models.Utility
{
    public class MapUtilities
    {
        public static void LaunchMapApplication(string Address, string City, string State)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case "Android":
                    Launcher.OpenAsync(new System.Uri($"geo:0,0?q=" + (Address + "+" + City + " " + State).Replace("#", "%23").Replace("&", "%26")));
                    break;
                default:
                    Launcher.OpenAsync(new System.Uri($"http://maps.apple.com/?q=" + (Address + "+" + City + " " + State).Replace("#", "%23").Replace("&", "%26")));
                    break;
            }
        }
    }
}
