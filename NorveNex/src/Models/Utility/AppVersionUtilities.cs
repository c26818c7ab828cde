/*
 * Compares dotted version strings of the form major.minor.revision and derives a numeric schema
 * version from the running app version. The public checks take a first-installed version string
 * from the caller. The two private comparers cut each string into parts through ParseToInt and
 * compare major, then minor, then revision. GetSchemaVersionNumber reads VersionTracking instead,
 * and every failure path ends in a fixed default value.
 */
using System;
using Serilog;
using Xamarin.Essentials;

namespace NorveNex.Models.Utility
{
    public class AppVersionUtilities
    {
        /// <summary>
        /// True when a first-install version is recorded and differs from the running
        /// AppInfo.VersionString. This is plain string inequality, so it says nothing about which
        /// version is newer, and null or empty input gives false.
        /// </summary>
        public static bool InstalledOnOldVersionOfApp(string firstInstalledOnVersionString)
        {
            if (string.IsNullOrEmpty(firstInstalledOnVersionString)) return false;
            return AppInfo.VersionString != firstInstalledOnVersionString;
        }

        /// <summary>
        /// True only when the first-install version lies strictly between the bounds: with bounds
        /// 2.0.0 and 3.0.0, 2.0.0 gives false, 2.5.1 gives true and 3.0.0 gives false. All three
        /// strings must be non-null and dotted, because ParseToInt indexes into them.
        /// </summary>
        public static bool InstalledBetweenVersions(string earliestVersionString, string latestVersionString,
            string firstInstalledOnVersionString)
        {
            return !VersionIsLessThanOrEqualTo(firstInstalledOnVersionString, earliestVersionString) &&
                   VersionIsLessThan(firstInstalledOnVersionString, latestVersionString);
        }

        /// <summary>
        /// The first part that differs decides the result, and a greater part in versionX falls
        /// through to false. Equal versions give true here, which is the only difference from
        /// VersionIsLessThan.
        /// </summary>
        private static bool VersionIsLessThanOrEqualTo(string versionX, string versionY)
        {
            if (ParseToInt(VersionNumber.Major, versionX) == ParseToInt(VersionNumber.Major, versionY))
            {
                if (ParseToInt(VersionNumber.Minor, versionX) == ParseToInt(VersionNumber.Minor, versionY))
                {
                    if (ParseToInt(VersionNumber.Revision, versionX) == ParseToInt(VersionNumber.Revision, versionY))
                        return true;
                    if (ParseToInt(VersionNumber.Revision, versionX) < ParseToInt(VersionNumber.Revision, versionY))
                        return true;
                }
                else if (ParseToInt(VersionNumber.Minor, versionX) < ParseToInt(VersionNumber.Minor, versionY))
                {
                    return true;
                }
            }
            else if (ParseToInt(VersionNumber.Major, versionX) < ParseToInt(VersionNumber.Major, versionY))
            {
                return true;
            }

            return false;
        }

        private static bool VersionIsLessThan(string versionX, string versionY)
        {
            if (ParseToInt(VersionNumber.Major, versionX) == ParseToInt(VersionNumber.Major, versionY))
            {
                if (ParseToInt(VersionNumber.Minor, versionX) == ParseToInt(VersionNumber.Minor, versionY))
                {
                    if (ParseToInt(VersionNumber.Revision, versionX) == ParseToInt(VersionNumber.Revision, versionY))
                        return false;
                    if (ParseToInt(VersionNumber.Revision, versionX) < ParseToInt(VersionNumber.Revision, versionY))
                        return true;
                }
                else if (ParseToInt(VersionNumber.Minor, versionX) < ParseToInt(VersionNumber.Minor, versionY))
                {
                    return true;
                }
            }
            else if (ParseToInt(VersionNumber.Major, versionX) < ParseToInt(VersionNumber.Major, versionY))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cuts out one part by dot positions: in 1.2.3 the dots sit at 1 and 3, so major is the
        /// text before index 1, minor is the single character at index 2, and revision is the text
        /// after index 3. A string without two dots makes Substring throw, and that exception is
        /// not caught here.
        /// </summary>
        private static int ParseToInt(VersionNumber versionNumber, string versionString)
        {
            var result = 0;
            string resultString;

            var firstDotPosition = versionString.IndexOf(".");

            var lastDotPosition = versionString.LastIndexOf(".");

            switch (versionNumber)
            {
                case VersionNumber.Major:
                    resultString = versionString.Substring(0, firstDotPosition);
                    break;
                case VersionNumber.Minor:
                    resultString = versionString.Substring(firstDotPosition + 1,
                        lastDotPosition - firstDotPosition - 1);
                    break;
                default:
                    resultString = versionString.Substring(lastDotPosition + 1,
                        versionString.Length - 1 - lastDotPosition);
                    break;
            }

            // A non-numeric part only writes its message to the console and counts as 0, so 1.x.3
            // compares like 1.0.3.
            try
            {
                result = int.Parse(resultString);
            }
            catch (FormatException e)
            {
                Console.WriteLine(e.Message);
            }

            return result;
        }


        /// <summary>
        /// Pads each part of VersionTracking.CurrentVersion to three digits and joins them, so
        /// 5.2.300 becomes the text 005002300 and the value 5002300. C# has no octal literals, so
        /// the leading zeros in the default only mirror that layout, and the default equals
        /// 5002300.
        /// </summary>
        public static ulong GetSchemaVersionNumber()
        {
            // Pad all 3 version numbers to 3 digits (001001001 == 1-1-1)
            // This threshold can support up to 1000 add/change/remove releases per major/minor release.
            // And 1000 major/minor releases per build. 
            ulong defaultValue = 005002300;

            try
            {
                // A version with fewer than three parts makes the index throw, and the outer catch
                // logs it and returns the default. A null CurrentVersion instead leaves all three
                // parts null and reaches the logged fallback below.
                var major = VersionTracking.CurrentVersion?.Split('.')?[0];
                var minor = VersionTracking.CurrentVersion?.Split('.')?[1];
                var build = VersionTracking.CurrentVersion?.Split('.')?[2];

                if (!string.IsNullOrEmpty(major) && !string.IsNullOrEmpty(minor) && !string.IsNullOrEmpty(build))
                {
                    var majorVersion = major.PadLeft(3, '0');
                    var minorVersion = minor.PadLeft(3, '0');
                    var buildVersion = build.PadLeft(3, '0');

                    var versionCode = majorVersion + minorVersion + buildVersion;

                    try
                    {
                        // A part containing non-digits makes this conversion throw, and the catch
                        // returns the default.
                        return Convert.ToUInt64(versionCode);
                    }
                    catch
                    {
                        Log.Information("Realm Schema Version Number Failed Conversion. Details: {@Details}",
                            new {majorVersion, minorVersion, buildVersion});
                        return defaultValue;
                    }
                }

                Log.Information("Realm Schema Version Number Null Major Minor or Build. Details: {@Details}",
                    new {major, minor, build});
                return defaultValue;
            }
            catch (Exception e)
            {
                Log.Error(e, "Get Schema Version Number Failed");
            }

            return defaultValue;
        }
    }
}
