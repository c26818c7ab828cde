/*
 * Checks a password against a pattern supplied by the caller (the server's password validator) or,
 * when none is given, against the built-in rule: 8 or more characters with a lowercase letter, an
 * uppercase letter, a number and a special character.
 */
using System.Text.RegularExpressions;

namespace NorveNex.Models.Utility
{
    public static class PasswordUtilities
    {
        const string DefaultPasswordRegex = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^a-zA-Z\d\s]).{8,}$";

        public static bool IsValidPassword(string password, string regex = null)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            return Regex.IsMatch(password, regex ?? DefaultPasswordRegex);
        }
    }
}
