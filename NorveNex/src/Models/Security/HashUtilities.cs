using System;
using System.Security.Cryptography;
using System.Text;

namespace NorveNex.Models.Security
{
    public class HashUtilities
    {
        #region string

        /// <summary>
        /// Reduces a string down to its bones.
        /// </summary>
        public static string GetHashFromString(string input)
        {
            SHA512Managed hashing = new SHA512Managed();
            byte[] hashValue = hashing.ComputeHash(Encoding.UTF8.GetBytes(input));

            var returnValue = new StringBuilder();
            foreach (var t in hashValue)
            {
                returnValue.Append(t.ToString("x2"));
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Determines if the supplied input, when hashed, matches
        /// the provided hashValue.
        /// </summary>
        public static bool VerifyHash(string input, string hash)
		{
            var hashOfInput = GetHashFromString(input);
            return StringComparer.OrdinalIgnoreCase.Equals(hashOfInput, hash);
        }

        #endregion

    }
}
