/*
 * Shows a patient's medications on a page: the constructor builds the layout and starts loading,
 * then the list fills in once the medications arrive, or a label takes its place when there are
 * none.
 */
using System.Collections.Generic;

using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileMedicationListPage : EVVORIOThemedContentPage
    {
        
       public ProfileMedicationListPage(Models.Patients.Patient patient)
        {
            InitializeComponent();
            // PopulateUI is async void and not awaited, so the page can appear before the list is
            // filled.
            PopulateUI(patient);
        }


        public async void PopulateUI(Models.Patients.Patient patient)
        {
            // The patient's first name is placed between two resource strings.
            ExplanationBox.Text = AppResources.Medication_Page_Explanation_Beginning + patient.FirstName + AppResources.Medication_Page_Explanation_End;

            List<Medication.MedicationListViewSource> medListViewSources = new List<Medication.MedicationListViewSource>();

            IList<Models.Medication.MedicationInformation> med = await patient.GetMedicationsAsync(true);

            foreach (Models.Medication.MedicationInformation m in med)
            {
                medListViewSources.Add(new Medication.MedicationListViewSource(m, false, false));
            }

            ProfileMedicationListView.DisplayMedications(medListViewSources);

            // An empty list is still passed to the list view, which is then hidden in favour of
            // NoMedsLabel.
            if (med.Count == 0)
            {
                NoMedsLabel.IsVisible = true;
                ProfileMedicationListView.IsVisible = false;
                
            }
        }
   }
}
