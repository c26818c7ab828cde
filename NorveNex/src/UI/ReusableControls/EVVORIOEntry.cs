/*
 * Single-line entry whose every edit is rewritten with curly quotes made straight and all
 * non-ASCII characters removed. The two static helpers are also called by the editor control,
 * which applies them in the same order.
 */
using System.Text;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOEntry : Xamarin.Forms.Entry
    {
        public enum ContentType
        {
            None,
            AddressCity,
            AddressCityAndState,
            AddressState,
            CountryName,
            CreditCardNumber,
            EmailAddress,
            FamilyName,
            FullStreetAddress,
            GivenName,
            JobTitle,
            Location,
            MiddleName,
            Name,
            NamePrefix,
            NameSuffix,
            NewPassword,
            Nickname,
            OneTimeCode,
            OrganizationName,
            Password,
            PostalCode,
            StreetAddressLine1,
            StreetAddressLine2,
            Sublocality,
            TelephoneNumber,
            Url,
            Username,
            DOB_Date,
            DOB,
            DOB_Month,
            DOB_Year,
            CreditCard_ExpirationDate,
            CreditCard_ExpirationDay,
            CreditCard_ExpirationMonth,
            CreditCard_ExpirationYear,
            CreditCard_SecurityCode,
            Gender,
            NewUsername,
            MiddleNameInitial,
            PhoneNumber_CountryCode,
            PhoneNumber_Device,
            Address_Locality,
            Address_Region
        }

        public ContentType TextContentType { get; set; }
        public bool HideClearButton { get; set; }
        public EVVORIOEntry()
        {
            TextChanged += (sender, args) =>
            {
                var entry = (EVVORIOEntry)sender;
                // Quotes go first: curly quotes lie above 127, so filtering first would delete
                // them instead of converting them.
                var s = ToASCII(StripIncompatableQuotes(entry.Text));
                // Writing Text raises TextChanged again; that pass finds the text already clean.
                entry.Text = s;
            };
        }
        public static string StripIncompatableQuotes(string s)
        {
            // Null and empty input are returned as they are.
            if (!string.IsNullOrEmpty(s))
                return s.Replace('‘', '\'').Replace('’', '\'')
                        .Replace('“', '"').Replace('”', '"');
            return s;
        }
        public static string ToASCII(string input)
        {
            // The flag is local, so each call shows at most one alert however many characters it
            // drops, and a later call may alert again.
            var displayAlert = true;

            if (string.IsNullOrEmpty(input))
                return input;

            var builder = new StringBuilder();

            foreach (var c in input)
            {
                // Each UTF-16 code unit above 127 is dropped, so "café" becomes "caf" and both
                // halves of a surrogate pair vanish.
                if (c > 127)
                {
                    if (displayAlert)
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.Invalid_Character, AppResources.Invalid_Character_Desc, AppResources.Okay);
                        displayAlert = false;
                    }
                }
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
