/*
 * Static access to the app's tracked version, build and version string. Each read is serialized by
 * one shared lock.
 */
using Xamarin.Essentials;

namespace NorveNex.Models
{
    public class AppVersionWrapper
    {
        /// <summary>
        /// Shared by all four methods, so tracking and reads never overlap.
        /// </summary>
        private static object VersionLock = new object();
        
        public static void Track()
        {
            lock (VersionLock)
            {
                VersionTracking.Track();
            }
        }

        public static string CurrentVersion()
        {
            lock (VersionLock)
            {
                return VersionTracking.CurrentVersion;
            }
        }

        public static string CurrentBuild()
        {
            lock (VersionLock)
            {
                return VersionTracking.CurrentBuild;
            }
        }

        public static string VersionString()
        {
            lock (VersionLock)
            {
                return AppInfo.VersionString;
            }
        }
    }
}
