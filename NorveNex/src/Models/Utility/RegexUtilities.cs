/*
 * Shared regular expressions: a web address (http, https or www.) and a link in the app's own
 * "norvenex://" scheme.
 */
using System.Text.RegularExpressions;

namespace NorveNex.Models.Utility
{
    public static class RegexUtilities
    {
        public static Regex ValidURL { get; } = new Regex(@"((https?://)|(www\.))[^\s<>""()\[\]]+[^\s<>""()\[\].,;:!?']", RegexOptions.IgnoreCase);

        public static Regex ValidNorveNexURL { get; } = new Regex(@"norvenex://[^\s<>""()\[\]]+[^\s<>""()\[\].,;:!?']", RegexOptions.IgnoreCase);
    }
}
