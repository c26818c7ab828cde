/*
 * Holds two labeled entries, one for a new password and one for its confirmation. Validate checks
 * them in a fixed order and stops at the first problem. Hints holds the password rules, and
 * failing any of them pushes a page that lists them all.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.Validation;
using NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordEntryView : ContentView
	{
		public PasswordEntryView()
		{
			InitializeComponent();
		}

		public IEnumerable<ValidationHint> Hints { get; set; }
		public EVVORIOEntry RawPasswordEntry
		{
			get
			{
				return password.Entry;
			}
		}

		public EVVORIOEntry RawConfirmEntry
		{
			get
			{
				return confirmPassword.Entry;
			}
		}

		public string Password => RawPasswordEntry.Text;

		public EVVORIOLabeledEntryControl RawPasswordLabeledEntryControl
		{
			get
			{
				return password;
			}
		}

		public void OnAppearing()
		{
			this.password.Entry.Focus();
		}

		public async Task<ValidationRuleResults> Validate()
		{
			var requiredRule = new ValidationRule
			{
				IsRequired = true
			};

			if (string.IsNullOrWhiteSpace(this.password.Entry.Text))
			{
				return requiredRule.Validate(this.password.Entry.Text, this.password.LabelText, this.password.Entry);
			}

			if (string.IsNullOrWhiteSpace(this.confirmPassword.Entry.Text))
			{
				return requiredRule.Validate(this.confirmPassword.Entry.Text, this.confirmPassword.LabelText, this.confirmPassword.Entry);
			}

			if (this.password.Entry.Text != this.confirmPassword.Entry.Text)
			{
				// On a mismatch both fields are emptied, so the user retypes both before the next
				// check.
				this.password.Entry.Text = "";
				this.confirmPassword.Entry.Text = "";
				return new ValidationRuleResults(false, AppResources.PasswordEntryView_DoNotMatchErrorTitle,
					AppResources.PasswordEntryView_DoNotMatchErrorMessage, this.password.Entry);
			}

			var passwordIsValid = true;
			// Every hint runs without stopping at the first failure; a single failing hint is
			// enough to mark the password invalid.
			foreach (var hint in Hints)
			{
				if (!hint.Validate(this.password.Entry.Text))
				{
					passwordIsValid = false;
				}
			}

			if (!passwordIsValid)
			{
				var errorPage = new BaseWizardPage(new PasswordHintView(Hints))
				{
					ButtonText = AppResources.Client_RetryButton
				};

				await Navigation.PushAsync(errorPage);

				errorPage.ButtonClicked += (args, sender) => { Navigation.PopAsync(); };
				// Handled tells the caller that the error page is already showing; its retry
				// button pops back to this view.
				return ValidationRuleResults.Handled;
			}

			return ValidationRuleResults.Successful;
		}
	}
}
