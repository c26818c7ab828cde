/*
 * Collects a first name, last name and date of birth for one onboarding wizard step, prefilling
 * the fields from a dictionary of earlier answers. Validate runs checks in a fixed order: the base
 * form check, then the first-name rule, then the last-name rule, then the date-of-birth rule. It
 * returns the first failure, so the user sees one error at a time, and each result names the
 * control to focus. The date-of-birth rule gets a custom delegate that checks the month, day and
 * year parts one by one before it checks the combined date.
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
	public partial class NameDOBEntryContentArea : WizardContentView
	{
		/// <summary>
		/// The getter trims and is null-safe along the whole control chain, while the setter writes
		/// the value unchanged into the entry.
		/// </summary>
		public String FirstName { 
			set {
				firstName.Entry.Text = value;
			}
			get {
				return firstName?.Entry?.Text?.Trim();
			}
		}

		public override bool ShowsKeyboard
		{
			get
			{
				return true;
			}
		}
		public String LastName
		{
			set
			{
				lastName.Entry.Text = value;
			}
			get
			{
				return lastName?.Entry?.Text?.Trim();
			}
		}
		/// <summary>
		/// Read from the composite date control; Validate treats null here as an invalid birthday
		/// once every part has passed its own check.
		/// </summary>
		public DateTime? DateOfBirth
		{
			get
			{
				return dateOfBirth.DateTime;
			}
		}
		public ValidationRule FirstNameValidationRule { get; set; }
		public ValidationRule LastNameValidationRule { get; set; }
		public ValidationRule DateOfBirthValidationRule { get; set; }
		/// <summary>
		/// When null, Validate skips the age check entirely.
		/// </summary>
		public int? MinimumAge { get; set; }

		/// <summary>
		/// The rules are stored before InitializeComponent, but the field limits and prefilled
		/// values must come after it, because they write into the controls it creates.
		/// </summary>
		public NameDOBEntryContentArea(ValidationRule firstNameValidationRule, ValidationRule lastNameValidationRule, ValidationRule dobValidationRule, int? minimumAge, IDictionary<string, string> previouslyEnteredValues)
		{
			FirstNameValidationRule = firstNameValidationRule;
			LastNameValidationRule = lastNameValidationRule;
			DateOfBirthValidationRule = dobValidationRule;
			MinimumAge = minimumAge;
			InitializeComponent();
		    // Falls back to 50 characters when no rule is given.
		    firstName.MaxLength = firstNameValidationRule?.MaximumLength ?? 50;
			 lastName.MaxLength = lastNameValidationRule?.MaximumLength ?? 50;
			dateOfBirth.SetCustomTitle(AppResources.Fields_DOB);
			PopulatePreviouslyEnteredValues(previouslyEnteredValues);
			this.firstName.Keyboard = Keyboard.Create(KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
			this.lastName.Keyboard = Keyboard.Create(KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
		}

		/// <summary>
		/// Lists the inner controls of the composite fields rather than the wrappers, so focus can
		/// stay on the actual month picker and the day and year entries.
		/// </summary>
		public override List<View> GetControlsToKeepFocus()
		{
			return new List<View> { firstName.Entry, lastName.Entry, dateOfBirth.RawMonthPicker, dateOfBirth.RawDayEntry, dateOfBirth.RawYearEntry};
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			firstName.Entry.Focus();
		}

		public override async Task<ValidationRuleResults> Validate()
		{
			// A failing base check returns at once, and no field rule runs.
			var nameAndDOBFormValidation = await base.Validate();

			if (!nameAndDOBFormValidation.IsValid)
			{
				return nameAndDOBFormValidation;
			}

			// Validates the raw, untrimmed entry text, passing the visible label as the field name
			// for error messages.
			var firstNameResult = FirstNameValidationRule.Validate(firstName.Entry.Text, firstName.LabelText, firstName.Entry);
			if (!firstNameResult.IsValid)
			{
				return firstNameResult;
			}

			var lastNameResult = LastNameValidationRule.Validate(lastName.Entry.Text, lastName.LabelText, lastName.Entry);
			if (!lastNameResult.IsValid)
			{
				return lastNameResult;
			}

			// The delegate ignores its arguments and reads the date controls directly; when the
			// rule is not required it returns success without checking anything.
			ValidationRule.CustomValidation customValidation = (value, fieldName, control) =>
			{
				if (DateOfBirthValidationRule.IsRequired)
				{
					//Ensure not null
					if (dateOfBirth.RawMonthPicker.SelectedIndex <= 0)
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldRequired.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_MonthLabel), AppResources.Errors_FieldRequiredMessage.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_MonthLabel), dateOfBirth.RawMonthPicker);
					}
					if (string.IsNullOrEmpty(dateOfBirth.RawDayEntry.Text))
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldRequired.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_FieldRequiredMessage.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
					}
					//all chars are digits?
					if (!int.TryParse(dateOfBirth.RawDayEntry.Text, out int out_day))
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_NotANumber.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
					}
					//Max days in month
					if (int.TryParse(dateOfBirth.RawDayEntry.Text, out int numberVal) && (numberVal < 1 || numberVal > 31))
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_InvalidDayOfMonth.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
					}
					if (string.IsNullOrEmpty(dateOfBirth.RawYearEntry.Text))
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldRequired.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_FieldRequiredMessage.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
					}
					//all chars are digits?
					if (!int.TryParse(dateOfBirth.RawYearEntry.Text, out int out_year))
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_NotANumber.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
					}
					//Verify there are 4 digits in year string
					if (int.TryParse(dateOfBirth.RawYearEntry.Text, out int numVal) && numVal.ToString().Length != 4)
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_Year4DigitRequirement.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
					}
					if (DateOfBirth == null)
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayInvalid.Replace("#FIELD#", AppResources.Fields_DOB), dateOfBirth.RawMonthPicker);
					}
					// Compared against the local clock, so a birth date of today passes.
					if (DateOfBirth > DateTime.Now)
					{
						return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayInFuture.Replace("#FIELD#", AppResources.Fields_DOB), dateOfBirth.RawMonthPicker);
					}
					if (MinimumAge != null)
					{
						// With MinimumAge 18, a computed age of 17 fails and the message gets "18"
						// in place of #MINAGE#.
						if (DateTimeExtensions.Age((DateTime)DateOfBirth) < MinimumAge)
						{
							return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayTooYoung.Replace("#FIELD#", AppResources.Fields_DOB).Replace("#MINAGE#", MinimumAge.ToString()), dateOfBirth.RawMonthPicker);
						}
					}
				}
				return ValidationRuleResults.Successful;
			};
			// The delegate does the real work; the string value passed here is not read by it.
			var DOBResult = DateOfBirthValidationRule.Validate(this.dateOfBirth.DateTime.ToString(), AppResources.Fields_DOB, dateOfBirth.RawMonthPicker, customValidation); ;
			if (!DOBResult.IsValid)
			{
				return DOBResult;
			}

			return ValidationRuleResults.Successful;
		}

		/// <summary>
		/// Looks up the keys "FirstName", "LastName" and "DateOfBirth"; a missing key leaves that
		/// field as it is, and an empty date string is skipped.
		/// </summary>
		public void PopulatePreviouslyEnteredValues(IDictionary<string, string> previouslyEnteredValues)
		{
			var prevEntered = "";
			if (previouslyEnteredValues.TryGetValue("FirstName", out prevEntered))
			{
				FirstName = prevEntered;
			}
			if (previouslyEnteredValues.TryGetValue("LastName", out prevEntered))
			{
				LastName = prevEntered;
			}
			if (previouslyEnteredValues.TryGetValue("DateOfBirth", out prevEntered) && !string.IsNullOrEmpty(prevEntered))
			{
				// Convert.ToDateTime parses with the current culture and throws FormatException on
				// text it cannot read.
				dateOfBirth.DateTime = Convert.ToDateTime(prevEntered);
			}
		}
	}
}
