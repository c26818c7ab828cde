/*
 * Lists a patient's insurance policies: once the XAML loads, PopulateUI sets the explanation text,
 * fetches the patient's third-party pay methods and binds them to the list, hiding the
 * no-insurance element when any exist.
 */
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InsurancePage : EVVORIOThemedContentPage
    {
        public InsurancePage(Models.Patients.Patient patient)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it writes to named XAML elements; being async
            // void, it returns at its first await, so the constructor finishes before policies
            // load.
            PopulateUI(patient);
        }

        async void PopulateUI(Models.Patients.Patient patient)
        {
            ExplanationBox.Text = AppResources.Insurance_Page_Explanation_Beginning + patient.FirstName + AppResources.Insurance_Page_Explanation_End;

            var pharmacyLocationDetailsList = new System.Collections.ObjectModel.ObservableCollection<Models.Patients.InsurancePolicy>();

            var insurancePolicyList = await patient.GetThirdPartyPayMethodsAsync(true, true, null);

            foreach (var pharmacyLocationItem in insurancePolicyList)
            {
                pharmacyLocationDetailsList.Add(pharmacyLocationItem);

            }
            pharmacyListView.ItemsSource = pharmacyLocationDetailsList;
            

            // An empty result leaves noInsurance as laid out in the XAML.
            if (pharmacyLocationDetailsList.Count > 0)
            {
                noInsurance.HeightRequest = 0;

                noInsurance.Margin = 0;

            }

        }
    }
}
