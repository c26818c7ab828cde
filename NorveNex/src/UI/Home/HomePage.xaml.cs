/*
 * The root page after sign-in: a dashboard card on top (the default picture, the refills in
 * progress, or a service status notice, as DashboardController picks it), buttons to the app's
 * features below it, and a menu (toolbar) that reaches every feature, grouped as the patient's
 * information, actions and the app. The Messages button shows the unread count and the Pharmacy
 * button whether the one pharmacy is open; both, and the dashboard, refresh each time the page
 * appears and when the app resumes while it is shown, and the Messages button again when the sync that
 * follows adds or deletes messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.UI.Dashboard;
using NorveNex.UI.LoginMain;
using NorveNex.UI.Profile;
using NorveNex.UI.Refill;
using NorveNex.UI.Reminders;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Security;
using NorveNex.UI.Settings;
using NorveNex.UI.StandalonePharmacyInfo;
using NorveNex.UI.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// The dashboard view now in DashboardArea; UpdateDashboard swaps the view only when the
        /// controller returns a different object.
        /// </summary>
        IDashboard CurrentDashboard;

        public HomePage()
        {
            InitializeComponent();

            // Starts with the default dashboard so the area has content before the first refresh
            // picks the relevant one.
            CurrentDashboard = DashboardController.NewDashboard(DashboardType.Default);
            // The cast relies on every IDashboard the controller returns also being a View.
            DashboardArea.Content = (View)CurrentDashboard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The menu is closed each time the page comes back into view.
            MenuPanel.IsVisible = false;
            Refresh();
            // Subscribed here and removed in OnDisappearing, so each appearance adds one
            // subscription, each disappearance removes it, and resume refreshes run only while
            // this page is shown.
            MessagingCenter.Subscribe<App>(this, NorveNex.Models.MessagingCenterConstants.ON_RESUME, sender => Refresh());
            // The update is posted to the main thread because it sets button text; the patient ID
            // sent with the message is not used.
            MessagingCenter.Subscribe<NorveNex.Models.ServiceRequests.MessageCenterSenderClass, string>(this, NorveNex.Models.MessagingCenterConstants.MESSAGES_ADDED_OR_DELETED,
                (sender, patientID) => Device.BeginInvokeOnMainThread(UpdateMessagesButton));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Both subscriptions are removed so hidden pages neither refresh nor touch their
            // buttons.
            MessagingCenter.Unsubscribe<App>(this, NorveNex.Models.MessagingCenterConstants.ON_RESUME);
            MessagingCenter.Unsubscribe<NorveNex.Models.ServiceRequests.MessageCenterSenderClass, string>(this, NorveNex.Models.MessagingCenterConstants.MESSAGES_ADDED_OR_DELETED);
        }

        void Refresh()
        {
            // UpdateMessagesButton runs to completion here; the pharmacy and dashboard updates are
            // async void and are not awaited, so they may finish in either order.
            UpdateMessagesButton();
            UpdatePharmacyButton();
            UpdateDashboard();
        }

        async void UpdateDashboard()
        {
            var dashboard = await DashboardController.GetRelevantDashboardAsync(CurrentDashboard);
            // Reference comparison: when the controller returns the same instance, the view is
            // left as it is rather than rebuilt.
            if (dashboard != CurrentDashboard)
            {
                CurrentDashboard = dashboard;
                DashboardArea.Content = (View)dashboard;
            }
        }

        void UpdateMessagesButton()
        {
            // Zero gives the plain label; 1 gives "1 " plus the singular text; 3 gives "3 " plus
            // the plural text.
            int unreadCount = Message.GetPatientUnreadMessages().Count();
            if (unreadCount == 0)
                MessagesButton.Text = AppResources.HomePageMessage_ButtonText;
            else
                MessagesButton.Text = unreadCount + " " + (unreadCount == 1 ? AppResources.HomePageMessaging_Singular_ButtonText : AppResources.HomePageMessaging_Plural_ButtonText);
        }

        /// <summary>
        /// One pharmacy: "Pharmacy" with Open or Closed under it once its hours are known. Several: "Pharmacies".
        /// </summary>
        async void UpdatePharmacyButton()
        {
            // With more than one location, the plural label is set and no hours are fetched.
            var locations = LocationManager.GetAllLocations();
            if (locations.Count > 1)
            {
                PharmacyButton.Text = AppResources.HomePagePharmacies_ButtonText;
                return;
            }

            // Set before the hours request, so the label is right even if hours never arrive; with
            // no location the button keeps this plain label.
            PharmacyButton.Text = AppResources.HomePagePharmacy_ButtonText;
            if (locations.Count == 0)
                return;

            // Hours are requested only for the single location; a null result leaves the plain
            // label.
            var hours = await HoursRequest.GetHoursForLocation(locations[0].DataExchangeIdentifier);
            // The open/closed callback is posted to the main thread before changing the label; the
            // second callback is empty, so that outcome leaves the plain label.
            hours?.CheckIfOpen(open => Device.BeginInvokeOnMainThread(() =>
            {
                PharmacyButton.Text = AppResources.HomePagePharmacy_ButtonText + "\n" + (open ? AppResources.HomePagePharmacy_OpenText : AppResources.HomePagePharmacy_ClosedText);
            }), () => { });
        }

        #region Actions

        /// <summary>
        /// Starts the refill workflow: pharmacy, then patient (or everyone), then the medications.
        /// </summary>
        public void RefillAction() => PerformUserAction(UserAction.Refill);

        /// <summary>
        /// Opens a patient's health information: pharmacy, then patient, then the profile menu.
        /// </summary>
        public void ProfileAction() => PerformUserAction(UserAction.Profile);

        /// <summary>
        /// Shared path for refill and the health-information actions: choose a location, check it
        /// offers the feature, choose patients, then open the page for the action. Each step's
        /// instruction text comes from LocationSelectionText and PatientSelectionText.
        /// </summary>
        async void PerformUserAction(UserAction action)
        {
            await ExistingLocationSelectionPage.ChooseLocation(Navigation, async location =>
            {
                if (location == null)
                {
                    // A null location shows the location error and stops the flow.
                    await DisplayAlert(AppResources.HomePage_ErrorTitle, AppResources.HomePage_LocationErrorMessage, AppResources.HomePage_ErrorButtonText);
                    return;
                }

                var features = location.Features;
                // Refill checks features.Refills and every other action checks features.Profile; a
                // location whose Features is null skips the check and carries on.
                if (features != null && !(action == UserAction.Refill ? features.Refills : features.Profile))
                {
                    await DisplayAlert(AppResources.HomePage_ErrorTitle, AppResources.HomePage_NoWorkflow_ErrorMessage, AppResources.HomePage_ErrorButtonText);
                    return;
                }

                // The last argument is true only for Refill; the patients chosen are passed to
                // OpenUserAction together with the location.
                await PatientSelectionList.ChoosePatient(new PatientSelectionList(PatientSelectionText(action), location, action == UserAction.Refill),
                    patients => OpenUserAction(action, patients, location));
            }, LocationSelectionText(action));
        }

        async void OpenUserAction(UserAction action, List<Patient> patients, Location location)
        {
            // Every action but Refill uses only the first chosen patient, and Refill gets the
            // whole list; an empty list leaves patient null.
            var patient = patients.FirstOrDefault();
            switch (action)
            {
                case UserAction.Refill:
                    // When the workflow calls back, navigation pops back to this page.
                    RefillWorkflowController.ShowRefillWorkflow(patients, location, async () => await ContentPageUtilities.PopToPage(this));
                    break;
                case UserAction.Profile:
                    await Navigation.PushAsync(new ProfileMenuPage(patient));
                    break;
                case UserAction.Medications:
                    await Navigation.PushAsync(new ProfileMedicationListPage(patient));
                    break;
                case UserAction.Insurance:
                    await Navigation.PushAsync(new InsurancePage(patient));
                    break;
                case UserAction.Allergies:
                    await Navigation.PushAsync(new AllergiesPage(patient));
                    break;
                case UserAction.HealthcareTeam:
                    await Navigation.PushAsync(new HealthcareTeamMemberPage(patient));
                    break;
            }
        }

        /// <summary>
        /// Refill, Medications, Insurance, Allergies and HealthcareTeam each have their own text;
        /// Profile and any other value fall to the profile text.
        /// </summary>
        static string LocationSelectionText(UserAction action)
        {
            switch (action)
            {
                case UserAction.Refill: return AppResources.LocationSelectionPage_Refill_InstructionText;
                case UserAction.Medications: return AppResources.LocationSelectionPage_Medication_InstructionText;
                case UserAction.Insurance: return AppResources.LocationSelectionPage_Insurance_InstructionText;
                case UserAction.Allergies: return AppResources.LocationSelectionPage_Allergy_InstructionText;
                case UserAction.HealthcareTeam: return AppResources.LocationSelectionPage_HealthcareTeam_InstructionText;
                default: return AppResources.LocationSelectionPage_Profile_InstructionText;
            }
        }

        /// <summary>
        /// Same mapping as LocationSelectionText, for the patient selection prompt; Profile and any
        /// other value get the view-profile text.
        /// </summary>
        static string PatientSelectionText(UserAction action)
        {
            switch (action)
            {
                case UserAction.Refill: return AppResources.PS_Refill;
                case UserAction.Medications: return AppResources.PS_Medications;
                case UserAction.Insurance: return AppResources.PS_Insurance;
                case UserAction.Allergies: return AppResources.PS_Allergies;
                case UserAction.HealthcareTeam: return AppResources.PS_HealthcareTeam;
                default: return AppResources.PS_ViewPatientProfile;
            }
        }

        #endregion

        #region Buttons and menu

        /// <summary>
        /// Toggles the menu; each item handler below hides it first, so it is not left open over
        /// the next page.
        /// </summary>
        void MenuClicked(object sender, EventArgs e) => MenuPanel.IsVisible = !MenuPanel.IsVisible;

        void RefillClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            RefillAction();
        }

        void HealthInfoClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            ProfileAction();
        }

        void MedicationListClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            PerformUserAction(UserAction.Medications);
        }

        void AllergiesClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            PerformUserAction(UserAction.Allergies);
        }

        void InsuranceClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            PerformUserAction(UserAction.Insurance);
        }

        void HealthcareTeamClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            PerformUserAction(UserAction.HealthcareTeam);
        }

        async void MessagesClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            // Built with an empty instruction string and null; the flags show all locations, the
            // primary patient, message previews and instructions.
            await MessagingPatientSelectionPage.ChoosePatient(new MessagingPatientSelectionPage(string.Empty, null)
            {
                ShowAllLocations = true,
                ShowPrimaryPatient = true,
                ShowMessagePreview = true,
                ShowInstructions = true
            }, Navigation, async (patient, pharmacy) =>
            {
                // The messaging screen gets the patient's ID at the chosen pharmacy, looked up by
                // that pharmacy's data exchange identifier.
                await Navigation.PushAsync(new MessagingScreen(patient.GetPioneerPersonID(pharmacy.DataExchangeIdentifier), pharmacy.DataExchangeIdentifier));
            });
        }

        async void RemindersClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            await Navigation.PushAsync(new ReminderListPage());
        }

        async void PharmacyClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            var locations = LocationManager.GetAllLocations();
            // Zero locations shows the location error, one opens that pharmacy's page directly,
            // and more than one opens a picker.
            if (locations.Count == 0)
                await DisplayAlert(AppResources.HomePage_ErrorTitle, AppResources.HomePage_LocationErrorMessage, AppResources.HomePage_ErrorButtonText);
            else if (locations.Count == 1)
                await Navigation.PushAsync(new StandalonePharmacyInfoPage(locations[0]));
            else
                await Navigation.PushAsync(new PharmacyInfoSelectionPage());
        }

        async void SettingsClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            await Navigation.PushAsync(new SettingsPage());
        }

        async void AddPatientClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            await ExistingLocationSelectionPage.ChooseLocation(Navigation, location =>
            {
                // When the wizard finishes, adding a patient pops back to this page, while adding
                // none pops only the top page.
                AddPatientWizard.AddPatient(this, location, async added =>
                {
                    if (added)
                        await ContentPageUtilities.PopToPage(this);
                    else
                        await Navigation.PopAsync();
                });
            }, AppResources.LocationSelectionPage_AddPatients_InstructionText);
        }

        async void AddPharmacyClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            // After a pharmacy is added, navigation returns to this page; the added location
            // itself is not used here.
            await AddLocationWizard.AddNewPharmacy(async location => await ContentPageUtilities.PopToPage(this), this);
        }

        async void SecurityOptionsClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            await Navigation.PushAsync(new SecurityOptions());
        }

        async void LegalInfoClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            await Navigation.PushAsync(new LegalInformationOptions());
        }

        async void LogoutClicked(object sender, EventArgs e)
        {
            MenuPanel.IsVisible = false;
            // Logging out goes through a confirmation page rather than happening here.
            await Navigation.PushAsync(new LogoutConfirmationPage());
        }

        #endregion
    }
}
