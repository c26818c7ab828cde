/*
 * Lists pharmacy locations from a registration lookup so the user can pick one, and reports the
 * pick through the PharmacySelected event with the email given at construction. Only entries with
 * a name, a LocationDEI and a PioneerPersonID are listed. If none qualify, showing the view brings
 * up an error alert and then pops the current page.
 */
namespace NorveNex.UI.Registration.WizardContentAreas
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using NorveNex.Models;
    using NorveNex.Models.Locations;
    using NorveNex.Models.Registration;
    using NorveNex.UI.ReusableControls;
    using NorveNex.UI.Wizards;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Carries the chosen location and the email; the email is null when the view was built without
    /// one.
    /// </summary>
    public class FindMyPharmacyEventArgs : EventArgs
    {
        public RegistrationLookupResponseDetail LocationSelected { get; set; }
        public string EmailAddress { get; set; }

        public FindMyPharmacyEventArgs(RegistrationLookupResponseDetail locationSelected, string email)
        {
            this.LocationSelected = locationSelected;
            this.EmailAddress = email;
        }
    }

    public partial class FindMyPharmacyContentView : WizardContentView
    {
        public override bool ShowsKeyboard => false;
        public event EventHandler<FindMyPharmacyEventArgs> PharmacySelected;

        public ObservableCollection<RegistrationLookupResponseDetail> LocationListObjects = new ObservableCollection<RegistrationLookupResponseDetail>();
        string EmailAddress;
        public FindMyPharmacyContentView(List<RegistrationLookupResponseDetail> locationDetails, string email = null)
        {
            this.InitializeComponent();
            // All three checks must pass: for example, an entry with a name and a LocationDEI but
            // a null PioneerPersonID is dropped.
            foreach (var locationDetail in locationDetails)
            {
                if (!string.IsNullOrEmpty(locationDetail.LocationName))
                {
                    if (locationDetail.LocationDEI != null)
                    {
                        if (locationDetail.PioneerPersonID != null)
                        {
                            this.LocationListObjects.Add(locationDetail);
                        }
                    }
                }
            }
            this.PharmacyList.ItemsSource = LocationListObjects;
            this.EmailAddress = email;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            VerifyLocations();
        }

        /// <summary>
        /// Runs on every appearance; with an empty list the alert offers only Dismiss, and the page
        /// is popped from the main page's navigation stack once it closes.
        /// </summary>
        public async void VerifyLocations()
        {
            if (LocationListObjects.Count == 0)
            {
                await App.Current.MainPage.DisplayAlert("Error", "No valid locations to show.", "Dismiss");
                await App.Current.MainPage.Navigation.PopAsync();
            }
        }


        public void PharmacySelectClicked(object sender, EventArgs args)
		{
            // The casts require the sender to be an EVVORIORoundedButton whose CommandParameter is
            // a RegistrationLookupResponseDetail; a non-null parameter of another type throws.
            var s = (EVVORIORoundedButton)sender;
            var parameter = (RegistrationLookupResponseDetail)s.CommandParameter;

            var eventArgs = new FindMyPharmacyEventArgs(parameter, this.EmailAddress);
            PharmacySelected?.Invoke(this, eventArgs);
        }
    }
}
