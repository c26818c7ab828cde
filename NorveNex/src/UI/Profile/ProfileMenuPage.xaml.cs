/*
 * Builds the profile menu for one patient. The constructor stores the navigation and patient in
 * static fields and creates five rounded buttons, each of which pushes a detail page for that
 * patient. PopulateUI then fills in the explanation text, adds the buttons and shows when the
 * profile was last updated.
 */
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients;
using NorveNex.Models.Settings;
using NorveNex.UI.Medication;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileMenuPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Static, so each newly constructed ProfileMenuPage overwrites both fields; the most
        /// recently built page wins.
        /// </summary>
        public static INavigation NavigationElement;
        public static Patient PassedPatient;

        private List<EVVORIORoundedButton> profileMenuButtonList;

        public ProfileMenuPage(Patient Patient)
        {
            InitializeComponent();

            NavigationElement = Navigation;
            PassedPatient = Patient;

            // Built before PopulateUI runs, because PopulateUI adds exactly this list; the list
            // order is the order passed to AddButtons.
            profileMenuButtonList = new List<EVVORIORoundedButton>() {
                new EVVORIORoundedButton(AppResources.Profile_Page_Medications, async () => await Navigation.PushAsync(new ProfileMedicationListPage(Patient))),
                new EVVORIORoundedButton(AppResources.Profile_Page_Allergies, async () => await Navigation.PushAsync(new AllergiesPage(Patient))),
                new EVVORIORoundedButton(AppResources.Profile_Page_Vaccines, async () => await Navigation.PushAsync(new VaccinePage(Patient))),
                new EVVORIORoundedButton(AppResources.Profile_Page_Healthcare_Team, async () => await Navigation.PushAsync(new HealthcareTeamMemberPage(Patient))),
                new EVVORIORoundedButton(AppResources.Profile_Page_Insurance, async () => await Navigation.PushAsync(new InsurancePage(Patient)))
            };

            PopulateUI(Patient);

            // Report if tutorials are not yet completed
            OnboardingStatus.ReportIfStillIncomplete();
        }

        public void PopulateUI(Patient Patient)
        {
            explanationBox.Text = AppResources.Profile_Page_Explanation_Beginning + Patient.FirstName + AppResources.Profile_Page_Explanation_End;
            buttonList.AddButtons(profileMenuButtonList);

            // A null time leaves updateLabel unchanged.
            DateTimeOffset? lastUpdateTime = NorveNex.Models.Patients.Profile.LatestProfileUpdate.GetTime();

            // The comparison uses local time. An update stamped earlier today shows as "Last
            // updated: Today 3:05 PM".
            if (lastUpdateTime != null && ((DateTimeOffset)lastUpdateTime).LocalDateTime.Date == DateTime.Today)
            {
                updateLabel.Text = "Last updated: Today " + ((DateTimeOffset)lastUpdateTime).LocalDateTime.ToString("h:mm tt");
            }
            else if (lastUpdateTime != null)
            {
                // An update from any other day shows the full month/day/year date with the time.
                updateLabel.Text = "Last updated: " + ((DateTimeOffset)lastUpdateTime).LocalDateTime.ToString("MM/dd/yyyy h:mm tt");
            }
        }
    }
}
