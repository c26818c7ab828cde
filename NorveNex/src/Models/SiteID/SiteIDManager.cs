/*
 * Reads the site number from a text resource embedded in the assembly. GetSiteID returns the raw
 * text, or an empty string if reading fails, and SiteID parses that text, giving null when it
 * isn't a valid integer.
 */
using System;
using System.IO;
using System.Reflection;

namespace NorveNex.Models.SiteID
{
    public class SiteIDManager
    {
        public static int? SiteID
        {
            get
            {
                try
                {
                    var siteID = GetSiteID();

                    if (int.TryParse(siteID, out var result))
                        return result;

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static string GetSiteID()
        {
            try
            {
                var assemblyName = $"Models.SiteID.SiteID.txt";
                Stream str = typeof(SiteIDManager).GetTypeInfo()
                                                  .Assembly
                                                  .GetManifestResourceStream($"NorveNex.{assemblyName}");
                var result = "";

                // If the resource isn't found, the stream is null and the StreamReader constructor
                // throws, which the catch turns into an empty string.
                using (var sr = new StreamReader(str))
                {
                    result = sr.ReadToEnd();
                }

                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
