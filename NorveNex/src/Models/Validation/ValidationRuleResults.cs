/*
 * Holds the outcome of a validation: the valid flag, the title and message to show, and the
 * control that failed. Successful and Handled build a new instance on each access, so setting
 * WasHandled on one never affects another. Handled has IsValid false, so ValidationRule.Validate
 * stops and returns it.
 */
using Xamarin.Forms;

namespace NorveNex.Models.Validation
{
    public class ValidationRuleResults
    {
        public bool IsValid { get; }
        public string ErrorTitle { get; }
        public string ErrorMessage { get; }
        public View Control { get; }
        public bool WasHandled { get; set; }

        public static ValidationRuleResults Successful => new ValidationRuleResults(true, null, null, null);
        public static ValidationRuleResults Handled => new ValidationRuleResults(false, null, null, null){WasHandled = true};

        public ValidationRuleResults(bool isValid, string errorTitle, string errorMessage, View control)
        {
            IsValid = isValid;
            ErrorTitle = errorTitle;
            ErrorMessage = errorMessage;
            Control = control;
        }
    }
}
