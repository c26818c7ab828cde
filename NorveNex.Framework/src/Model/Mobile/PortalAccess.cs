/*
 * Three portal link strings, each given a default at construction so that none starts out null.
 */
namespace NorveNex.Framework.Model.Mobile
{
    public class PortalAccess
    {
        public PortalAccess() { }

        public string RefillsUrl { get; set; } = "https://www.google.com";
        public string ProfileUrl { get; set; } = "https://www.yahoo.com";
        public string RemindersUrl { get; set; } = "https://www.bing.com";
    }
}
