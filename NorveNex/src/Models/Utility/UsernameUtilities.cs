/*
 * Checks a username against a pattern supplied by the caller (the server's username validator) or,
 * when none is given, against the built-in rule: at least 3 letters.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace NorveNex.Models.Utility
{
    public static class UsernameUtilities
    {
        public static bool IsValidUsername(string username, string regex = null)
        {
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            if (regex != null)
            {
                return Regex.IsMatch(username, regex);
            }

            return username.Count(char.IsLetter) >= 3;
        }
    }
}
