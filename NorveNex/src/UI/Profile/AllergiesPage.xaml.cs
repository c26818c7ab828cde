/*
 * Shows a patient's allergies in a list, under an explanation that names the patient, and swaps in
 * a fallback label when there are none.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using NorveNex.Models.Patients;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllergiesPage : EVVORIOThemedContentPage
    {
        public AllergiesPage(Patient Patient)
        {
            InitializeComponent();

            PopulateUI(Patient);
        }

        /// <summary>
        /// The constructor does not wait for this async void method, so the page appears before the
        /// list loads; the explanation text is set before the await.
        /// </summary>
        public async void PopulateUI(Patient Patient)
        {
            ExplanationBox.Text = AppResources.Allergies_Page_Explanation_Beginning + Patient.FirstName + AppResources.Allergies_Page_Explanation_End;

            ObservableCollection<Allergy> ObservableCollectionAllergies =
                new ObservableCollection<Allergy>();

            var Allergies = await Patient.GetAllergiesAsync(true, true, null);
            foreach (Allergy Allergy in Allergies)
            {
                ObservableCollectionAllergies.Add(Allergy);
            }

            AllergiesListView.ItemsSource = ObservableCollectionAllergies;

            // An empty result still binds an empty collection, so the list is hidden and the
            // no-allergies label is shown instead.
            if (Allergies.Count == 0)
            {
                NoAllergiesLabel.IsVisible = true;
                AllergiesListView.IsVisible = false;
            }
        }
    }
}
