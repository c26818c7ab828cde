using System;
using System.Linq;
using NorveNex.UI.Utilities;

namespace NorveNex.Models.Extensions
{
    public static class StringExtensions
    {
        public static string StripNonNumericCharacters(this string value)
        {
            return new string(value.Where(c => char.IsDigit(c)).ToArray());
        }

        public static bool IsLength(this string value, params int[] lengths)
        {
            if (value == null)
            {
                return false;
            }
            if (lengths == null || lengths.Length == 0)
            {
                return false;
            }
            return lengths.Contains(value.Length) ? true : false;
        }

        /// <summary>
        /// Determines if the input value is a numeric zip code in either the 5 or 9-digit format.
        /// </summary>
        public static bool IsZipCode(this string value)
        {
            return value?.StripNonNumericCharacters().IsLength(5, 9) == true;
        }

        /// <summary>
        /// Determines if the input string is numeric only. False if null.
        /// </summary>
        public static bool IsNumeric(this string value)
        {
            return value?.ToCharArray().All(char.IsDigit) == true;
        }

        /// <summary>
        /// Determines if the input value is a phone number without an extension. Valid lengths are 10, or 11 (if it starts with '1')
        /// </summary>
        public static bool IsPhoneNumberWithoutExtension(this string value)
        {
            var strippedValue = value?.StripNonNumericCharacters();
            if (strippedValue == null)
            {
                return false;
            }
            return strippedValue.IsLength(10) || (strippedValue.IsLength(11) && strippedValue.First() == '1');
        }

        /// <summary>
        /// Returns a 5 or 9-digit zip code in an unformatted value if possible.
        /// </summary>
        public static string ToUnformattedZipCode(this string value)
        {
            return value == null || !value.IsZipCode() ? null : value?.StripNonNumericCharacters();
        }

        /// <summary>
        /// Returns a phone number in an 10 or 11-digit unformatted value if possible.
        /// </summary>
        public static string ToUnformattedPhoneNumber(this string value)
        {
            return value == null || !value.IsPhoneNumberWithoutExtension() ? null : value?.StripNonNumericCharacters();
        }

        /// <summary>
        /// Returns a cleaned input string so it strips out non-numeric characters. If the first numeric is a 1, it assumes a 11-digit phone number is involved.
        /// The output should have a result like 1HHHSSSLLLL where 
        /// the 1 is optional depending on the phone number (1-NXX-NXX-XXXX)
        /// HHH is the area code, SSS is the exchange, and LLLL is the line number.
        /// Any remaining digits are appended after a comma as the extension.
        /// This is valid when calling a web or native app URI.
        /// </summary>
        public static string ToURIFormattedPhoneNumber(this string value)
        {
            var valueToCheck = value?.StripNonNumericCharacters();
            if (string.IsNullOrEmpty(valueToCheck))
            {
                return null;
            }

            var charSetLength = 10;
            if (valueToCheck.First() == '1')
            {
                charSetLength++;
            }

            if (valueToCheck.Length < charSetLength)
            {
                return null;
            }

            string phoneNumber = valueToCheck.Substring(0, charSetLength);

            if (valueToCheck.Length > charSetLength )
            {
                var extension = valueToCheck.Substring(charSetLength);

                phoneNumber = $"{phoneNumber},{extension}";
            }

            return phoneNumber;
        }

        public static string ToFormattedPhone(this string value, string format = "(###) ###-####")
        {
            if(string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(format))
            {
                return null;
            }
            string val = value.StripNonNumericCharacters();

            var sb = new System.Text.StringBuilder();

            int charCount = 0;
            foreach(char ch in format.ToArray())
            {
                if(ch == '#')
                {
                    if(charCount >= val.Length)
                    {
                        break;
                    }
                    sb.Append(val[charCount]);
                    charCount++;
                }
                else
                {
                    sb.Append(ch);
                }
            }


            return sb.ToString();

        }

		/// <summary>
		/// Determines if the input value contains one of the known partner URLs.
		/// </summary>
		public static bool IsPioneerLink(this string link)
		{
            foreach (var pioneerURL in HyperLinkUtilities.PioneerURLs)
            {
                if (link.Contains(pioneerURL))
                    return true;
            }
            return false;
		}
	}
}
