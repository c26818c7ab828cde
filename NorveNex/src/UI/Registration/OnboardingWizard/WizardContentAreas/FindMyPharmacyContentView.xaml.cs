/*
 * Wizard step that lists pharmacy locations from a lookup response and reports the one the user
 * picks. The constructor keeps only complete entries and binds them to the list. When the view
 * appears, an empty list shows an error and pops the page. A button tap raises PharmacySelected
 * with the chosen location and the email given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorveNex.Models.Registration;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	/// <summary>
	/// Payload for PharmacySelected: the chosen location plus the email address that was handed to
	/// the view.
	/// </summary>
	public class FindMyPharmacyEventArgs : EventArgs {
		public RegistrationLookupResponseDetail LocationSelected { get; set; }
		public string EmailAddress { get; set; }
		public FindMyPharmacyEventArgs(RegistrationLookupResponseDetail locationSelected, string email)
		{
			LocationSelected = locationSelected;
			EmailAddress = email;
		}
	}
	public partial class FindMyPharmacyContentView : WizardContentView
	{
		public override bool ShowsKeyboard
		{
			get
			{
				return false;
			}
		}
		public event EventHandler<FindMyPharmacyEventArgs> PharmacySelected;
		public ObservableCollection<RegistrationLookupResponseDetail> LocationListObjects = new ObservableCollection<RegistrationLookupResponseDetail>();
		private string EmailAddress;
		public FindMyPharmacyContentView(List<RegistrationLookupResponseDetail> locationDetails, string email = null)
		{
			this.InitializeComponent();
			foreach (var deet in locationDetails) {
				// An entry is kept only if it has a non-empty name and both LocationDEI and
				// PioneerPersonID are set; for example, a named location with no PioneerPersonID
				// is dropped.
				if(!string.IsNullOrEmpty(deet.LocationName) && deet.LocationDEI.HasValue && deet.PioneerPersonID.HasValue)
				{
					LocationListObjects.Add(deet);
				}
		}
			PharmacyList.ItemsSource = LocationListObjects;
			EmailAddress = email;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			VerifyLocations();
		}

		public async void VerifyLocations()
		{
			// This checks the filtered list, so a response whose entries all fail the filter also
			// ends up here.
			if (LocationListObjects.Count == 0)
			{
				await App.Current.MainPage.DisplayAlert("Error", "No valid locations to show.", "Dismiss");
				await App.Current.MainPage.Navigation.PopAsync();
			}
		}

		public void PharmacySelectClicked(object sender, EventArgs args)
		{
			// The selected location is read from the tapped button's CommandParameter, so each
			// row's button must carry its RegistrationLookupResponseDetail.
			var passVal = new FindMyPharmacyEventArgs(((RegistrationLookupResponseDetail)((EVVORIORoundedButton)sender).CommandParameter),this.EmailAddress);
			PharmacySelected?.Invoke(this, passVal);
		}
	}
}
