/*
 * Checks a security question or answer (or another free-text value such as a phone number) against
 * a pattern supplied by the caller; with no pattern any non-blank value is valid.
 */
using System.Text.RegularExpressions;

namespace NorveNex.Models.Utility
{
    public static class SecurityQuestionAndAnswerUtilities
    {
        public static bool IsValidQuestionOrAnswer(string value, string regex = null)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return regex == null || Regex.IsMatch(value, regex);
        }
    }
}
