/*
 * Wizard step for username and password entry that can submit itself from the keyboard. The
 * constructor gives both fields required-only rules and sets the password entry's return key to
 * run Entry_ReturnedAsync. That method validates the form. It then either hands off to
 * HandleLoginAction or shows the first error and refocuses the failing control. Validate checks
 * the base form, then the username, then the password, and stops at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.Validation;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	public partial class LoginPageContentView : WizardContentView
	{
		public override bool ShowsKeyboard
		{
			get
			{
				return true;
			}
		}

		public ValidationRule UsernameValidationRule { get; set; }
		public ValidationRule PasswordValidationRule{ get; set; }
		public delegate void LoginButtonHandler(object sender, BaseWizardPageButtonClickEventArgs e);
		/// <summary>
		/// The owner sets this to perform the login; if it is null, a valid return-key submit does
		/// nothing further.
		/// </summary>
		public LoginButtonHandler HandleLoginAction;

		public string UsernameText
		{
			get
			{
				return Username.Entry.Text;
			}
			set
			{
				Username.Entry.Text = value;
			}
		}

		public string PasswordText
		{
			get
			{
				return Password.Entry.Text;
			}
			set
			{
				Password.Entry.Text = value;
			}
		}
		public LoginPageContentView(string username = null)
		{
			InitializeComponent();
			// A null or empty username leaves the field as the XAML defines it.
			if(!string.IsNullOrEmpty(username))
			{
				Username.Entry.Text = username;
			}
			UsernameValidationRule = new ValidationRule() { IsRequired = true };
			PasswordValidationRule = new ValidationRule() { IsRequired = true };
			// The return key passes null event args, so HandleLoginAction receives null args when
			// the login is triggered from the keyboard.
			Password.Entry.ReturnCommand = new Command(() => Entry_ReturnedAsync(Password.Entry, null));
		}

		protected async void Entry_ReturnedAsync(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			//Regardless, we don't want the keyboard still dismissing when the action is triggered.
			Password.Entry.Focus(); //If we don't have this, the cursor flashes in the entry for ~0.1 seconds after returning. Doesn't look great.
			var result = await Validate();

			if (result.IsValid)
			{
				HandleLoginAction?.Invoke(Password.Entry, args);
			}
			else
			{
				// The title falls back to a default when the result has none. The continuation may
				// run off the UI thread, so after the alert is dismissed the focus call is sent
				// back through BeginInvokeOnMainThread.
				await App.Current.MainPage.DisplayAlert(result.ErrorTitle ?? AppResources.WizardValidationOutput_DefaultErrorTitle, result.ErrorMessage, AppResources.StandardButtons_Ok)
					.ContinueWith(t =>
						  {
							  Device.BeginInvokeOnMainThread(() =>
							  {
								  result.Control.Focus();
							  });
						  });
			}
		}
		/// <summary>
		/// Lists both entries as the controls the wizard base should keep focus on.
		/// </summary>
		public override List<View> GetControlsToKeepFocus()
		{
			return new List<View> { Username.Entry, Password.Entry};
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			Username.Entry.Focus();
		}

		public override async Task<ValidationRuleResults> Validate()
		{
			var signupFormValidation = await base.Validate();

			if (!signupFormValidation.IsValid)
			{
				return signupFormValidation;
			}

			// Each field's LabelText is passed as its display name, and its entry as the control
			// for the result.
			var usernameResult = UsernameValidationRule.Validate(Username.Entry.Text, Username.LabelText, Username.Entry);
			if (!usernameResult.IsValid)
			{
				return usernameResult;
			}

			var passwordResult = PasswordValidationRule.Validate(Password.Entry.Text, Password.LabelText, Password.Entry);
			if (!passwordResult.IsValid)
			{
				return passwordResult;
			}

			return ValidationRuleResults.Successful;
		}
	}
}
