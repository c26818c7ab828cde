/*
 * Starts App Center analytics and crash reporting and returns the app secret for the running
 * platform. The iOS secret is a fixed string, while the Android one is read from an embedded text
 * resource on each request; StartAppCenter joins both into one key string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace NorveNex
{
    public class AppCenterManager
    {
        #region AppSecret Files

        private const string IOS_APP_SECRET_FILENAME = @"AppCenterConfig.iOSAppSecret.txt";
        private const string ANDROID_APP_SECRET_FILENAME = @"AppCenterConfig.AndroidAppSecret.txt";

        #endregion

        #region AppSecrets

        public static string IOS_ID => "<IOS_APP_SECRET>";

        /// <summary>
        /// Recomputed on every access; a failed read gives an empty string.
        /// </summary>
        public static string ANDROID_ID => GetAppSecret("Android");

        #endregion


        static string GetAppSecret(string platform)
        {
            try
            {
                string resourceid;
                // Any other value selects the Android file.
                if (platform.Equals(Device.iOS))
                    resourceid = IOS_APP_SECRET_FILENAME;
                else
                    resourceid = ANDROID_APP_SECRET_FILENAME;

                var assembly = typeof(AppCenterManager).GetTypeInfo().Assembly;
                // The full name is the namespace prefix plus the file name, e.g.
                // NorveNex.AppCenterConfig.AndroidAppSecret.txt.
                Stream stream = assembly.GetManifestResourceStream($"NorveNex." + resourceid);

                string text = "";
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }

                return text;
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static void StartAppCenter()
        {
            // The SDK uses the part matching the running platform.
            AppCenter.Start($"ios={IOS_ID};android={ANDROID_ID}", typeof(Analytics), typeof(Crashes));
        }

        public static string GetAppID()
        {
            if (Device.RuntimePlatform == "iOS")
                return IOS_ID;
            else
                return ANDROID_ID;

        }

        public AppCenterManager()
        {
        }
    }
}
