/*
 * Lists a patient's vaccines. The constructor starts PopulateUI without awaiting it, and
 * PopulateUI sets the explanation text and fetches vaccines behind a cancellable loading screen.
 * The name-sorted result is bound to the list view. An empty result hides the list and shows a
 * label instead.
 */
using NorveNex.DependencyServices;
using NorveNex.Models.Patients;
using NorveNex.Models.ServiceRequests;
using NorveNex.ServiceRequests.PatientServices;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.UI.Profile
{
    public partial class VaccinePage : EVVORIOThemedContentPage
    {
        public VaccinePage(Patient patient)
        {
            InitializeComponent();

            PopulateUI(patient);
        }

        /// <summary>
        /// This is async void and is called from the constructor, so the page appears before the
        /// data arrives.
        /// </summary>
        private async void PopulateUI(Patient patient)
        {
            // A null patient falls back to the default name here.
            ExplanationBox.Text = AppResources.Vaccines_Page_Explanation_Beginning + (patient?.FirstName ?? AppResources.PatientDefaultName) + AppResources.Vaccines_Page_Explanation_End;

            ObservableCollection<Vaccine> ObservableCollectionVaccines = new ObservableCollection<Vaccine>();
            List<Vaccine> list = await GetVaccineData(patient);
            foreach (Vaccine m in list)
            {
                ObservableCollectionVaccines.Add(m);
            }
            VaccinesListView.ItemsSource = ObservableCollectionVaccines;

            // An empty list can come from no vaccines, a failed request or a user cancel; all
            // three show the no-vaccines label.
            if (list.Count == 0)
            {
                NoVaccinesLabel.IsVisible = true;
                VaccinesListView.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns the vaccines sorted by name. The list stays empty when the request fails or is
        /// cancelled.
        /// </summary>
        private async Task<List<Vaccine>> GetVaccineData(Patient patient)
        {
            List<Vaccine> vaccines = new List<Vaccine>();
            // Set by the cancel callback and read inside the task lambda, so a response arriving
            // after cancel is discarded and no alert is shown.
            bool userCanceled = false;
            try
            {
                await LoadingScreen.PerformCancellableTask(AppResources.LoadingMessage_Vaccine, async (t) =>
                {
                    var response = await GetPatientVaccinesRequest.GetPatientVaccines(patient.NorveNexPatientID);

                    if (!userCanceled && response != null && !response.IsError)
                    {
                        // This is the only place the empty default list is replaced.
                        vaccines = response.JSONArray.ToList();
                    }
                    else if (!userCanceled)
                    {
                        await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, response.ErrorTextAdditional, AppResources.Cancel);
                    }
                }, () => {
                    userCanceled = true;
                });
                
                // The loading screen is hidden here only when the user did not cancel.
                if(!userCanceled)
                {
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "GetVaccineData Exception, {Message}, {InnerException}", ex.Message, ex.InnerException?.Message);
                if (!userCanceled)
                {
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                }
                // The error alert is shown on the top page of the main navigation stack, whether
                // or not the user cancelled.
                await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, ex.Message, AppResources.Cancel);
            }

            // Names are sorted ascending with the default comparer. For example, "Tetanus" and
            // "Hepatitis B" come back as "Hepatitis B", "Tetanus".
            return vaccines?.OrderBy(m => m.Name).ToList<Vaccine>();
        }
    }
}
