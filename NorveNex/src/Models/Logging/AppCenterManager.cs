/*
 * Starts App Center crash and usage reporting with a per-platform app secret and returns the
 * current platform's secret. A helper can also read a secret from a text file embedded in the
 * assembly.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Net.Http;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.Models.Logging
{
    public class AppCenterManager
    {
        private const string IOS_APP_SECRET_FILENAME = "AppCenterConfig.iOSAppSecret.txt";
        private const string ANDROID_APP_SECRET_FILENAME = "AppCenterConfig.AndroidAppSecret.txt";
        static string IosId { get { return "<IOS_APP_CENTER_SECRET>"; } }
        static string AndroidId { get { return "<ANDROID_APP_CENTER_SECRET>"; } }

        private static string GetAppSecret(string platform)
        {
            try
            {
                // Any platform text other than exactly "iOS" selects the Android file.
                var fileName = platform.Equals("iOS") ? IOS_APP_SECRET_FILENAME : ANDROID_APP_SECRET_FILENAME;
                var assembly = typeof(AppCenterManager).GetTypeInfo().Assembly;
                // The resource name is the NorveNex prefix plus the file name; a missing resource
                // gives an empty string.
                var stream = assembly.GetManifestResourceStream($"NorveNex.{fileName}");
                string text = "";

                if (stream == null)
                {
                    return text;
                }

                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }

                return text;
            }
            catch (Exception)
            {
                // Read failures also give an empty string, so callers cannot tell a failure from a
                // missing file.
                return "";
            }
        }

        public static void StartAppCenter()
        {
            // One combined secret string keyed by platform lets the SDK pick the right one;
            // Analytics and Crashes are started together.
            AppCenter.Start("ios=" + IosId + ";" +
                            "android=" + AndroidId,
                    typeof(Analytics), typeof(Crashes));
        }

        public static string GetAppId() 
        {
            // Every platform other than iOS gets the Android id.
            return Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? IosId : AndroidId;
        }
    }
}
