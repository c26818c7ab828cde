/*
 * Collects a cell phone number as a wizard step, prefilling it from the stored registration cache
 * and writing the unformatted number back to that cache once validation passes. Validate runs the
 * base checks first, then the optional cell rule, and saves only after both succeed, so a failed
 * check leaves the cache unchanged.
 */
namespace NorveNex.UI.Registration.WizardContentAreas
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
    using NorveNex.Models.Extensions;
    using NorveNex.Models.Registration;
	using NorveNex.Models.Validation;
	using NorveNex.UI.ReusableControls;
	using NorveNex.UI.Wizards;
	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
	using Xamarin.Forms.Xaml;

	public partial class CellEntryContentView : WizardContentView
	{
		/// <summary>
		/// Reads pass the entry text through ToUnformattedPhoneNumber and give null when Text is
		/// null; writes put the value into the entry as given.
		/// </summary>
		public string CellPhoneNumber
		{
			get
			{
				return this.CellPhone.Entry.Text?.ToUnformattedPhoneNumber();
			}
			set
			{
                this.CellPhone.Entry.Text = value;
			}
		}
		public override bool ShowsKeyboard => true;

		public ValidationRule CellPhoneValidationRule { get; set; }

		public CellEntryContentView(ValidationRule cellPhoneValidationRule, IDictionary<string, string> previouslyEnteredValues)
		{
			this.InitializeComponent();

			this.CellPhoneValidationRule = cellPhoneValidationRule;

			this.PopulatePreviouslyEnteredValues();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// On Android the window resizes for the soft keyboard while this step shows;
			// OnDisappearing restores Pan so later views go back to panning.
			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
			}

            this.CellPhone.Entry.Focus();
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
			}
		}

		public override async Task<ValidationRuleResults> Validate()
		{
			var fieldValidationResult = await base.Validate();
			if (!fieldValidationResult.IsValid)
			{
				return fieldValidationResult;
			}

			// A null result means no cell rule was set: the negation of null is null, and ?? false
			// turns that into false, so the check is skipped and saving goes ahead.
			var cellPhoneValidationResult = this.ValidateCell();

			if (!cellPhoneValidationResult?.IsValid ?? false)
			{
				return cellPhoneValidationResult;
			}

			// Only the first cache record is used; if there is none or it is no longer valid, a
			// new record holding just the phone number is added instead.
			var cache = RealmManager.All<RegistrationCache>().FirstOrDefault();
			if (cache != null && cache.IsValid)
			{
				RealmManager.Write(() =>
				{
					cache.CellPhoneNumber = this.CellPhoneNumber;
					RealmManager.AddOrUpdate(cache);
				});
			}
			else
			{
				var newCache = new RegistrationCache
				{
					CellPhoneNumber = this.CellPhoneNumber
				};

				RealmManager.Write(() =>
				{
					RealmManager.AddOrUpdate(newCache);
				});
			}

			return ValidationRuleResults.Successful;
		}

		private ValidationRuleResults ValidateCell()
		{
			var validationRule = this.CellPhoneValidationRule;
			if (validationRule == null)
			{
				return null;
			}

			return validationRule.Validate(this.CellPhone.Entry.Text?.ToUnformattedPhoneNumber(), AppResources.Fields_CellPhone, this.CellPhone.Entry);
		}

		private void PopulatePreviouslyEnteredValues()
		{
			var cache = RealmManager.All<RegistrationCache>().FirstOrDefault();
			if (cache != null && cache.IsValid)
			{
				this.CellPhoneNumber = cache.CellPhoneNumber;
			}
		}
	}
}
