/*
 * Offers the two ways to grow an account: add a family member at the given pharmacy
 * (AddPatientWizard) or link another pharmacy (AddLocationWizard). Texts and image come from the
 * "AddPatientOrPharmacy" resources. After a successful addition it returns to the page that opened
 * it and runs the caller's completion.
 */
using System;
using NorveNex.Models.Locations;
using NorveNex.UI.Utilities;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
    public class AddPatientOrPharmacyPage : BaseWizardPage
    {
        private readonly Page PreviousPage;
        private readonly Location Location;
        private readonly Action Completion;

        public AddPatientOrPharmacyPage(Page previousPage, Location location, Action completion = null) : base("AddPatientOrPharmacy", new ExplanationContentArea())
        {
            PreviousPage = previousPage;
            Location = location;
            Completion = completion;

            this.button.TitleText = AppResources.ManagePharmaciesAndPatient_Member_Add;
            this.button2.IsVisible = true;
            this.button2.TitleText = AppResources.ManagePharmaciesAndPatient_Pharmacy_Add;

            this.button.Clicked += AddPatient;
            this.button2.Clicked += AddPharmacy;
        }

        private void AddPatient(object sender, EventArgs e)
        {
            AddPatientWizard.AddPatient(this, Location, async (addedPatient) =>
            {
                if (addedPatient)
                {
                    await ContentPageUtilities.PopToPage(PreviousPage);
                    Completion?.Invoke();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            });
        }

        private async void AddPharmacy(object sender, EventArgs e)
        {
            await AddLocationWizard.AddNewPharmacy(async location =>
            {
                await ContentPageUtilities.PopToPage(PreviousPage);
                await App.Current.MainPage.DisplayAlert(
                    AppResources.Success,
                    AppResources.AddMemberOrPharmacy_Pharmacy_Added_Successfully,
                    AppResources.Okay);
                Completion?.Invoke();
            }, this);
        }
    }
}
