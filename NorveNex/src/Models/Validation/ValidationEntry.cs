/*
 * Checks one field value against one regular expression and, on failure, builds a result whose
 * title and message have the field token replaced by the field name. A null value fails without
 * running the pattern. When the field name is exactly "Username", the message comes from
 * ErrorMessage instead of UserMessage. ValidationRule.Validate calls this once per entry, in
 * order, with a title template that holds the field token.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;


namespace NorveNex.Models.Validation
{
	public class ValidationEntry
	{
	    public ValidationType ValidationTypeID { get; set; }

        /// <summary>
        /// The regular expression to use for validation
        /// </summary>
		public string Regex { get; set; }
        /// <summary>
        /// The message to give the user
        /// </summary>
        public string UserMessage { get; set; }
        /// <summary>
        /// A developer specific error message to write to the local log
        /// </summary>
        public string ErrorMessage { get; set; }

	    /// <summary>
	    /// Leaves every property null, so Regex must be set before Validate is called on a non-null
	    /// value, because Regex.IsMatch throws ArgumentNullException for a null pattern.
	    /// </summary>
	    public ValidationEntry()
	    {
	        
	    }
        /// <summary>
        /// Create a new validation entry
        /// </summary>
        /// <param name="regex">regular expression to validate by</param>
        /// <param name="message">message the user should see</param>
        public ValidationEntry( string regex, string message ) : this( regex, message, null )
        {
        }

        /// <summary>
        /// Create a new validation entry
        /// </summary>
        /// <param name="regex">regular expression to validate by</param>
        /// <param name="message">message the user should see</param>
	    /// <param name="errorMessage">message for the developer logs</param>
	    public ValidationEntry(string regex, string message, string errorMessage)
	    {
	        Regex = regex;
	        UserMessage = message;
	        ErrorMessage = errorMessage;
	    }

        /// <summary>
        /// Validate the value given
        /// </summary>
        /// <param name="value">value to validate</param>
        /// <param name="fieldName">field name</param>
        /// <param name="errorTitle">error title</param>
        /// <param name="control">control where the ValidationRule is being applied</param>
        /// <returns>results of the validation including any error messages to display to the user</returns>
        public ValidationRuleResults Validate(string value, string fieldName, string errorTitle, View control )
        {
            // An empty string still goes through the pattern, so whether "" passes depends on the
            // expression. IsMatch succeeds on a match anywhere in the value unless the pattern is
            // anchored with ^ and $.
            bool isValid = value != null;
            if (isValid)
                isValid = System.Text.RegularExpressions.Regex.IsMatch(value, Regex);
    
            // Get field-specific errors
            var finalErrorMessage = UserMessage;
            // The comparison is exact and case-sensitive. With the two-argument constructor
            // ErrorMessage is null, so a failing "Username" field gets a null message.
            if (fieldName == "Username")
            {
                finalErrorMessage = ErrorMessage;
            }

            // Example: errorTitle "#FIELD# is Invalid" with fieldName "Email" gives "Email is
            // Invalid". A null fieldName puts an empty string in place of the token, and a null
            // title or message stays null. On success a new shared-nothing Successful instance is
            // returned.
            return isValid 
                ? ValidationRuleResults.Successful 
                : new ValidationRuleResults( false, errorTitle?.Replace( ValidationRule.FIELD_TOKEN, fieldName ?? ""), finalErrorMessage?.Replace(ValidationRule.FIELD_TOKEN, fieldName ?? ""), control );
        }
	}
}
