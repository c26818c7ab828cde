using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;

using NorveNex.Models.Validation;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	public partial class PasswordSelection : NorveNex.UI.Wizards.WizardContentView
	{
		/// <summary>
		/// Gets a value whether the keyboard is shown
		/// </summary>
		public override bool ShowsKeyboard
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the password validation rule.
		/// </summary>
		/// <value>The password validation rule.</value>
		public ValidationRule PasswordValidationRule { get; set; }

		/// <summary>
		/// Gets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get { return passwordEntry.Password; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordSelection"/> class.
		/// </summary>
		public PasswordSelection(ValidationRule passwordValidationRule)
		{
			PasswordValidationRule = passwordValidationRule;
			InitializeComponent ();

            //if there aren't hints then hide the password entry view
            if (passwordValidationRule == null || (!PasswordValidationRule?.Hints?.Any() ?? true))
            {
                passwordEntry.IsVisible = false;
            }
            else
            {
                passwordEntry.Hints = passwordValidationRule.Hints;
            }
		}

		/// <summary>
		/// Invoked when whe page appears
		/// </summary>
		public override void OnAppearing ()
		{
			base.OnAppearing ();

			passwordEntry.OnAppearing ();
		}
	
		public override List<View> GetControlsToKeepFocus()
		{
			return new List<View>
			{
				this.passwordEntry.RawPasswordEntry,
				this.passwordEntry.RawConfirmEntry
			};
		}

		public override async Task<ValidationRuleResults>Validate()
		{        
            var result = await base.Validate();
            if (!result.IsValid)
            {
                return result;
            }

			result = await passwordEntry.Validate();
			if (!result.IsValid)
			{
				return result;
			}

			if (PasswordValidationRule != null)
            {
                result = PasswordValidationRule.Validate(
                    Password,
                    passwordEntry.RawPasswordLabeledEntryControl.LabelText,
                    passwordEntry.RawPasswordEntry);
                if (!result.IsValid)
                {
					return result;
                }
            }

			return ValidationRuleResults.Successful;
		}
	}
}
