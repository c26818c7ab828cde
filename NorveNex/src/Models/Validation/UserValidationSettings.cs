/*
 * Holds account validation rules, legend texts and registration code settings as plain properties;
 * it does not check any input itself.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Models.Validation
{
    public class UserValidationSettings
    {

        public ValidationRule PasswordValidationRule { get; set; }

        public ValidationRule UsernameValidationRule { get; set; }

        public ValidationRule EmailValidationRule { get; set; }

        public ValidationRule SecQuestionValidationRule { get; set; }

        public ValidationRule SecAnswerValidationRule { get; set; }

        public ValidationRule PhoneNumberValidationRule { get; set; }

        public bool PasswordCannotContainUsername { get; set; }
        
        public string PasswordLegend { get; set; }
        
        public string UsernameLegend { get; set; }
        
        public string SecurityQuestionsLegend { get; set; }
        
        public IEnumerable<string> SecurityQuestionsAddedLegend { get; set; }
        
        public int SecurityQuestionCount { get; set; }

        public DateTime UserOldestDateOfBirth { get; set; }

        /// <summary>
        /// Nullable, unlike the other counts, so an unset minimum age stays distinct from zero.
        /// </summary>
        public int? MinimumUserAge { get; set; }

        public int RegistrationCodeLength { get; set; }

        /// <summary>
        /// Nothing here ties this alphabet to RegistrationCodeLength; the code that uses these
        /// settings must apply both.
        /// </summary>
        public IEnumerable<char> RegistrationCodeAlphabet { get; set; }
    }
}
