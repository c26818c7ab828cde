/*
 * Collects first name, last name and date of birth for a registration wizard step, prefills them
 * from the first stored RegistrationCache record, and writes them back only after they pass
 * validation. The constructor stores the validation rules, applies their length caps and loads
 * cached values. Validate runs the base check, then first name, last name and date of birth, and
 * returns the first failure it finds, so the user sees one error at a time. While the step is
 * showing, Android's soft-keyboard mode is switched to Resize, and it is set back to Pan when the
 * step goes away.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Extensions;
using NorveNex.Models.Registration;
using NorveNex.Models.Validation;
using NorveNex.UI.Wizards;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.WizardContentAreas {
    public partial class NameDOBEntryContentArea : WizardContentView {
        public override bool ShowsKeyboard {
            get {
                return true;
            }
        }

        /// <summary>
        /// The getter trims and gives null if the control, its entry or its text is missing; the
        /// setter writes the raw value, so a value set with spaces reads back trimmed.
        /// </summary>
        public string FirstName {
            get { return firstName?.Entry?.Text?.Trim(); }
            set { firstName.Entry.Text = value; }
        }
        public string LastName {
            get { return lastName?.Entry?.Text?.Trim(); }
            set { lastName.Entry.Text = value; }
        }
        /// <summary>
        /// Comes straight from the segmented picker; Validate reports it as an invalid birthday
        /// when it is null.
        /// </summary>
        public DateTime? DateOfBirth {
            get { return dateOfBirth.DateTime; }
        }
        public ValidationRule FirstNameValidationRule { get; set; }
        public ValidationRule LastNameValidationRule { get; set; }
        public ValidationRule DateOfBirthValidationRule { get; set; }
        /// <summary>
        /// Null turns off the minimum age check in Validate.
        /// </summary>
        public int? MinimumAge { get; set; } = null;

        public NameDOBEntryContentArea (ValidationRule firstNameValidationRule,
            ValidationRule lastNameValidationRule,
            ValidationRule dobValidationRule,
            int? minimumAge) {

            FirstNameValidationRule = firstNameValidationRule;
            LastNameValidationRule = lastNameValidationRule;
            DateOfBirthValidationRule = dobValidationRule;
            MinimumAge = minimumAge;
            InitializeComponent ();
            // Uses the rule's MaximumLength, or 50 when the rule or its limit is null; a rule with
            // MaximumLength 30 caps the field at 30 characters.
            firstName.MaxLength = firstNameValidationRule?.MaximumLength ?? 50;
            lastName.MaxLength = lastNameValidationRule?.MaximumLength ?? 50;
            dateOfBirth.SetCustomTitle (AppResources.Fields_DOB);
            // Must come after InitializeComponent, because it writes into the firstName, lastName
            // and dateOfBirth controls.
            PopulatePreviouslyEnteredValues ();
            firstName.Keyboard = Keyboard.Create (KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
            lastName.Keyboard = Keyboard.Create (KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
        }

        public override void OnAppearing () {
            base.OnAppearing ();
            // The mode is set app-wide, which is why OnDisappearing puts Pan back; otherwise later
            // pages would keep resizing for the keyboard.
            if (Device.RuntimePlatform == "Android") {
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android> ().UseWindowSoftInputModeAdjust (WindowSoftInputModeAdjust.Resize);
            }
            firstName.Entry.Focus ();
        }

        public override void OnDisappearing () {
            base.OnDisappearing ();
            if (Device.RuntimePlatform == "Android") {
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android> ().UseWindowSoftInputModeAdjust (WindowSoftInputModeAdjust.Pan);
            }
        }

        public async override Task<ValidationRuleResults> Validate () {
            ValidationRuleResults baseResults = await base.Validate ();
            if (!baseResults.IsValid) {
                return baseResults;
            }

            // The untrimmed entry text is validated here, while the trimmed FirstName is what gets
            // saved to the cache.
            ValidationRuleResults results = FirstNameValidationRule.Validate (firstName.Entry.Text, firstName.LabelText, firstName.Entry);
            if (!results.IsValid) {
                return results;
            }

            results = LastNameValidationRule.Validate (lastName.Entry.Text, lastName.LabelText, lastName.Entry);
            if (!results.IsValid) {
                return results;
            }

            // Checks the date parts in screen order (month, then day, then year) before the
            // combined date. Each failure names the raw control that is at fault. When the date of
            // birth is not required, it succeeds without checking anything.
            ValidationRule.CustomValidation customValidation = (value, fieldName, control) => {
                if (DateOfBirthValidationRule.IsRequired) {
                    // Index 0 fails here as well as -1, so the first picker item never counts as a
                    // chosen month.
                    if (dateOfBirth.RawMonthPicker.SelectedIndex <= 0) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldRequired.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_MonthLabel), AppResources.Errors_FieldRequiredMessage.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_MonthLabel), dateOfBirth.RawMonthPicker);
                    }

                    if (string.IsNullOrEmpty (dateOfBirth.RawDayEntry.Text)) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldRequired.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_FieldRequiredMessage.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
                    }
                    if (!int.TryParse (dateOfBirth.RawDayEntry.Text, out int day)) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldInvalid.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_NotANumber.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
                    }

                    // This is a range check only: 31 passes whatever month is chosen, and 0 or 32
                    // fail.
                    if (int.TryParse (dateOfBirth.RawDayEntry.Text, out day)) {
                        if (day < 1 || day > 31) {
                            return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), AppResources.Errors_InvalidDayOfMonth.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_DayLabel), dateOfBirth.RawDayEntry);
                        }
                    }

                    if (string.IsNullOrEmpty (dateOfBirth.RawYearEntry.Text)) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldRequired.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_FieldRequiredMessage.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
                    }
                    if (!int.TryParse (dateOfBirth.RawYearEntry.Text, out int year)) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldInvalid.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_NotANumber.Replace ("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
                    }
                    if (int.TryParse (dateOfBirth.RawYearEntry.Text, out year)) {
                        // The length of the parsed number is tested, not the typed text, so "1985"
                        // and "01985" both pass and "985" fails.
                        if (year.ToString().Length != 4) {
                            return new ValidationRuleResults(false, AppResources.Errors_FieldInvalid.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), AppResources.Errors_Year4DigitRequirement.Replace("#FIELD#", AppResources.Fields_DOB + " " + AppResources.EVVORIOSegmentedDatePickerView_YearLabel), dateOfBirth.RawYearEntry);
                          }
                    }
                        
                    if (DateOfBirth == null) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldInvalid.Replace ("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayInvalid.Replace ("#FIELD#", AppResources.Fields_DOB), dateOfBirth.RawMonthPicker);
                    }
                    // The check compares against local now, so a birth date of today passes.
                    if (DateOfBirth.Value > DateTime.Now) {
                        return new ValidationRuleResults (false, AppResources.Errors_FieldInvalid.Replace ("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayInFuture.Replace ("#FIELD#", AppResources.Fields_DOB), dateOfBirth.RawMonthPicker);
                    }
                    if (MinimumAge != null) {
                        // With MinimumAge 18 and an age of 17 this fails, and #MINAGE# in the
                        // message becomes "18".
                        if (DateOfBirth.Value.Age () < MinimumAge.Value) {
                            return new ValidationRuleResults (false, AppResources.Errors_FieldInvalid.Replace ("#FIELD#", AppResources.Fields_DOB), AppResources.Errors_BirthdayTooYoung.Replace ("#FIELD#", AppResources.Fields_DOB).Replace ("#MINAGE#", MinimumAge.Value.ToString ()), dateOfBirth.RawMonthPicker);
                        }
                    }
                }
                return ValidationRuleResults.Successful;
            };

            // A date of birth with no value turns into an empty string here. The closure above is
            // passed along with it for the rule to use.
            results = DateOfBirthValidationRule.Validate(dateOfBirth.DateTime.ToString(), AppResources.Fields_DOB, dateOfBirth.RawMonthPicker, customValidation);
            if (!results.IsValid) {
                return results;
            }

            // Only the first cache record is read or updated. If it is missing or no longer valid
            // in Realm, a new record is added instead.
            var cache = RealmManager.All<RegistrationCache>().FirstOrDefault();
            if ((cache != null) && cache.IsValid) {
                RealmManager.Write(() => {
                    cache.FirstName = FirstName;
                    cache.LastName = LastName;
                    // Keeps null when no date is entered, and otherwise converts the DateTime to a
                    // DateTimeOffset.
                    cache.DateOfBirth = dateOfBirth.DateTime != null ? (DateTimeOffset)dateOfBirth.DateTime : (DateTimeOffset?)null;
                    RealmManager.AddOrUpdate(cache);
                });
            }
            else {
                var newCache = new RegistrationCache() { FirstName = FirstName, LastName = LastName, DateOfBirth = dateOfBirth.DateTime != null ? (DateTimeOffset)dateOfBirth.DateTime : (DateTimeOffset?)null };
                RealmManager.Write(() => {
                    RealmManager.AddOrUpdate(newCache);
                });
            }

            return ValidationRuleResults.Successful;
        }

        /// <summary>
        /// Rebuilds the date from year, month and day only, so any time or offset stored in the
        /// cache is dropped.
        /// </summary>
        public void PopulatePreviouslyEnteredValues () {
            var cache = RealmManager.All<RegistrationCache>().FirstOrDefault();
            if ((cache != null) && cache.IsValid) {
                FirstName = cache.FirstName;
                LastName = cache.LastName;
                if (cache.DateOfBirth != null) {
                    dateOfBirth.DateTime = new DateTime(cache.DateOfBirth.Value.Year, cache.DateOfBirth.Value.Month, cache.DateOfBirth.Value.Day);
                }
            }
        }
    }
}
