/*
 * Wizard step that collects a cell phone number and an email address, fills them from a dictionary
 * of earlier answers, and validates them when the wizard asks. The constructor stores the two
 * rules before it sizes the email field and fills in the values. Validate runs the base checks
 * first. It then applies the phone rule to the unformatted number and the email rule to the
 * trimmed, lower-cased address, and returns the first failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.Extensions;
using NorveNex.Models.Validation;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	public partial class CellEmailEntryContentView : WizardContentView
	{
		/// <summary>
		/// The getter strips the entry text to an unformatted number, but the setter writes
		/// whatever it is given; null text stays null.
		/// </summary>
		public String CellPhone
		{
			set
			{
				cellPhone.Entry.Text = value;
			}
			get
			{
				return cellPhone.Entry.Text?.ToUnformattedPhoneNumber();
			}
		}

		public override bool ShowsKeyboard
		{ 
			get
			{
				return true;
			}
		}
		public String EmailAddress
		{
			set
			{
				email.Entry.Text = value;
			}
			get
			{
				return email.Entry.Text?.Trim();
			}
		}
		public ValidationRule CellPhoneValidationRule { get; set; }
		public ValidationRule EmailValidationRule { get; set; }
		public CellEmailEntryContentView(ValidationRule cellPhoneValidationRule, ValidationRule emailValidationRule, IDictionary<string, string> previouslyEnteredVaules)
		{
			InitializeComponent();
			CellPhoneValidationRule = cellPhoneValidationRule;
			EmailValidationRule = emailValidationRule;
			// This must follow the rule assignment above; with no email rule the length cap falls
			// back to 255 characters.
			email.Entry.MaxLength = EmailValidationRule?.MaximumLength ?? 255; 
			PopulatePreviouslyEnteredValues(previouslyEnteredVaules);
		}
		public override List<View> GetControlsToKeepFocus()
		{
			return new List<View> { cellPhone.Entry, email.Entry };
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			cellPhone.Entry.Focus();
		}

		public override async Task<ValidationRuleResults> Validate()
		{
			var cellEmailValidation = await base.Validate();

			if (cellEmailValidation.IsValid)
			{
				var cellNumberResults = CellPhoneValidationRule?.Validate(cellPhone.Entry.Text?.ToUnformattedPhoneNumber(), AppResources.Fields_CellPhone, cellPhone.Entry);
				// A missing phone rule gives a null result, which counts as valid here; the same
				// holds for the email rule below.
				if (!(cellNumberResults?.IsValid ?? true))
				{
					return cellNumberResults;
				}

				// EmailAddress trims the text and ToLower then lower-cases it, so the rule only
				// ever sees the lower-case form.
				var emitAddressResult = EmailValidationRule?.Validate(EmailAddress?.ToLower(), AppResources.Fields_Email, email.Entry);
				if (!(emitAddressResult?.IsValid ?? true))
				{
					return emitAddressResult;
				}

				return ValidationRuleResults.Successful;
			}
			else
			{
				return cellEmailValidation;
			}
		}

		public void PopulatePreviouslyEnteredValues(IDictionary<string, string> previouslyEnteredValues)
		{
			var prevEntered = "";
			// A missing key leaves that field unchanged, and each TryGetValue call overwrites
			// prevEntered.
			if (previouslyEnteredValues.TryGetValue("CellPhoneNumber", out prevEntered))
			{
				CellPhone = prevEntered;
			}
			if (previouslyEnteredValues.TryGetValue("EmailAddress", out prevEntered))
			{
				EmailAddress = prevEntered;
			}
		}
	}
}
