/*
 * Wraps string.IsNullOrWhiteSpace as an extension that can be called even on a null string.
 */
namespace NorveNex.Framework.Extensions
{
    public static class StringExtensions
    {
        internal static bool IsNullOrWhiteSpace(this string inputString)
        {
            return string.IsNullOrWhiteSpace(inputString);
        }
    }
}
