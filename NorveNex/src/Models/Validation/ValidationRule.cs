/*
 * Runs one field's checks in a fixed order and returns the first failure. The order is: the
 * optional custom delegate, then the required check on blank input, then minimum length, then
 * maximum length, then each ValidationEntry in turn. Built-in failures take their title and
 * message from AppResources, with the field and length tokens replaced. A value that passes every
 * check gets a Successful result.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace NorveNex.Models.Validation
{
	public class ValidationRule
	{
        /// <summary>
        /// A custom check that returns IsValid false stops validation immediately, and its result
        /// is returned unchanged. This includes ValidationRuleResults.Handled.
        /// </summary>
        public delegate ValidationRuleResults CustomValidation(string value, string fieldName, View control);

        /// <summary>
        /// Public so ValidationEntry can replace the same token in its title and message.
        /// </summary>
        public const string FIELD_TOKEN = "#FIELD#";
        public const string MINAGE_TOKEN = "#MINAGE#";
        private const string MINLENGTH_TOKEN = "#MINLENGTH#";
        private const string MAXLENGTH_TOKEN = "#MAXLENGTH#";

        /// <summary>
        /// Whether or not the value is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Minimum Length in characters
        /// </summary>
        public int? MinimumLength { get; set; }

        /// <summary>
        /// Maximum Length in characters
        /// </summary>
        public int? MaximumLength { get; set; }

        /// <summary>
        /// List of validations to check against the input
        /// </summary>
        public IEnumerable<ValidationEntry> Validations { get; set; }

        /// <summary>
        /// List of hints associated with a control
        /// </summary>
	    public IEnumerable<ValidationHint> Hints { get; set; }

        /// <summary>
        /// Run the validations against the given value
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <param name="fieldName">Used to create more specific error messages using tokens</param>
        /// <param name="control">The control that is the validation rule is associated with</param>
        /// <param name="additionalCustomValidation">Additional custom validation method to optionally run</param>
        /// <returns>The results of the validation</returns>
        public ValidationRuleResults Validate(string value, string fieldName = null, View control = null, CustomValidation additionalCustomValidation = null)
        {
            if (additionalCustomValidation != null)
            {
                // The custom check runs before the blank check, so it also receives null and
                // whitespace values. It must return a non-null result, because result.IsValid is
                // read at once. A valid result is discarded and checking continues.
                var result = additionalCustomValidation(value, fieldName, control);
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // Check for null or empty
            if (string.IsNullOrWhiteSpace(value))
            {
                // Whitespace-only input counts as empty. A blank value that is not required
                // succeeds without the length or pattern checks, so MinimumLength never rejects
                // blank input. A null fieldName removes the token, because string.Replace treats a
                // null replacement as empty.
                if (IsRequired)
                {
                    return new ValidationRuleResults(false,
                        AppResources.Errors_FieldRequired.Replace(FIELD_TOKEN, fieldName),
                        AppResources.Errors_FieldRequiredMessage.Replace(FIELD_TOKEN, fieldName), control);
                }
                return ValidationRuleResults.Successful;
            }

            // Check against minimum
            if (MinimumLength.HasValue)
            {
                // Length counts UTF-16 characters of the untrimmed value. Example: with
                // MinimumLength 8, "abc" has length 3, which fails, and "#MINLENGTH#" becomes "8"
                // in both the title and the message.
                if (value.Length < MinimumLength.Value)
                {
                    return new ValidationRuleResults(false,
                        AppResources.Errors_FieldTooShort.Replace(FIELD_TOKEN, fieldName).Replace(MINLENGTH_TOKEN, MinimumLength.Value.ToString()),
                        AppResources.Errors_FieldTooShortMessage.Replace(FIELD_TOKEN, fieldName).Replace(MINLENGTH_TOKEN, MinimumLength.Value.ToString()), control);
                }
            }

            // Check against maximum
            if (MaximumLength.HasValue)
            {
                // The maximum is inclusive. With MaximumLength 10, a value of 10 characters passes
                // and one of 11 fails.
                if (value.Length > MaximumLength.Value)
                {
                    return new ValidationRuleResults(false,
                        AppResources.Errors_FieldTooLong.Replace(FIELD_TOKEN, fieldName).Replace(MAXLENGTH_TOKEN, MaximumLength.Value.ToString()),
                        AppResources.Errors_FieldTooLongMessage.Replace(FIELD_TOKEN, fieldName).Replace(MAXLENGTH_TOKEN, MaximumLength.Value.ToString()), control);
                }
            }

            // Check Regular Expression Validations
            if (Validations?.Any() == true)
            {
                // Entries run in enumeration order, and the first failing entry's result is
                // returned. The title template "#FIELD# is Invalid" is filled in with the field
                // name by ValidationEntry.
                foreach (var validation in Validations)
                {
                    var result = validation.Validate(value, fieldName, $"{FIELD_TOKEN} is Invalid", control);
                    if (!result.IsValid)
                    {
                        return result;
                    }
                }
            }

            // All is good, return success
            return ValidationRuleResults.Successful;
        }
    }
}
