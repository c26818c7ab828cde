/*
 * Checks an address against a pattern supplied by the caller or, when none is given, against a
 * built-in pattern.
 */
using System.Text.RegularExpressions;

namespace NorveNex.Models.Utility
{
    class EmailUtilities
    {
        // Regex Reference: https://regex101.com/
        public static bool IsValidEmail(string email, string regex = null)
        {
            if (regex != null)
            {
                var match = Regex.Match(email, regex);
                if (!match.Success)
                {
                    return false;
                }
            }
            else
            {
                var match = Regex.Match(email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
                if (!match.Success)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
