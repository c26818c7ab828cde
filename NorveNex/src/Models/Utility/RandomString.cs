/*
 * Makes random strings from a chosen character set, e.g. message source IDs (32 hex digits) and
 * file group identifiers (upper-case letters).
 */
using System.Security.Cryptography;
using System.Text;

namespace NorveNex.Models.Utility
{
    /// <summary>
    /// Instances carry no state; all the work is in the static GetString.
    /// </summary>
    public class RandomString
    {
        public enum CharacterSetType
        {
            Hex,
            Uppercase,
            Lowercase,
            Alphanumeric
        }

        /// <summary>
        /// Any value not listed falls to the default branch, the 62-character alphanumeric set.
        /// </summary>
        static string Characters(CharacterSetType type)
        {
            switch (type)
            {
                case CharacterSetType.Hex:
                    return "0123456789ABCDEF";
                case CharacterSetType.Uppercase:
                    return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                case CharacterSetType.Lowercase:
                    return "abcdefghijklmnopqrstuvwxyz";
                default:
                    return "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            }
        }

        /// <summary>
        /// Each character is one random byte taken modulo the set size; with the hex set, byte 200
        /// gives index 200 % 16 = 8, the digit 8.
        /// </summary>
        public static string GetString(CharacterSetType type, int length = 16)
        {
            string characters = Characters(type);
            // length sets the number of random bytes and so of characters; 0 gives an empty
            // string, and a negative length throws when the array is made.
            var bytes = new byte[length];
            // The cryptographic generator is disposed right after it fills the buffer.
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var result = new StringBuilder(length);
            foreach (byte b in bytes)
            {
                result.Append(characters[b % characters.Length]);
            }
            return result.ToString();
        }
    }
}
