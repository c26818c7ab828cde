/*
 * Wizard page that collects a username: it focuses its entry when shown, names that entry as the
 * control to keep focus, and validates in two stages, base checks then the injected rule,
 * returning the first failure.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Validation;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
    public partial class UsernameCreationEntryView : WizardContentView
    {
        public UsernameCreationEntryView(ValidationRule usernameValidationRule)
        {
            UsernameValidationRule = usernameValidationRule;
            InitializeComponent();

            // KeyboardFlags.None turns off auto-capitalization, spellcheck and suggestions, so the
            // keyboard does not alter typed usernames.
            entry.Keyboard = Keyboard.Create(KeyboardFlags.None);
        }

        public override bool ShowsKeyboard => true;
        public ValidationRule UsernameValidationRule { get; set; }
        /// <summary>
        /// Only this property trims; Validate passes the raw Text, so surrounding spaces still
        /// reach the rule.
        /// </summary>
        public string Username => entry.Entry.Text.Trim();

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the entry brings up the soft keyboard as soon as the page appears.
            entry.Entry.Focus();
        }

        public override List<View> GetControlsToKeepFocus()
        {
            return new List<View>
            {
                entry.Entry
            };
        }

        public override async Task<ValidationRuleResults> Validate()
        {
            ValidationRuleResults baseResult = await base.Validate();

            // A base failure returns early, so the username rule only runs on input that passed
            // the base checks.
            if (!baseResult.IsValid)
            {
                return baseResult;
            }

            ValidationRuleResults usernameResult = UsernameValidationRule.Validate(entry.Entry.Text, entry.LabelText, entry.Entry);

            if (!usernameResult.IsValid)
            {
                return usernameResult;
            }

            return ValidationRuleResults.Successful;
        }
    }
}
