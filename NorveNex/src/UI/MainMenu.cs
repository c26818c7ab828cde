/*
 * Shows the start screen with three buttons: the first logs an onboarding audit event and opens
 * login with Username, the second starts registration, and the third starts account recovery, each
 * through the shared controllers. On the first appearance in the process, when no
 * LatestVersionInfo record is stored, it looks for legacy account data and, if found, migrates it
 * behind a loading screen and passes the result to the login check. Unless the page was opened
 * from the wait-time screen, each appearance sets the shared RegistrationController instance to
 * null.
 */
namespace NorveNex.UI
{
    using System.Linq;
    using NorveNex.UI.LoginMain;
    using NorveNex.UI.Registration.OnboardingWizard;
    using NorveNex.UI.ReusableControls;
    using NorveNex.UI.Wizards;

    internal class MainMenu : BaseWizardPage
    {
        /// <summary>
        /// Static, so the legacy check is decided once per process across all MainMenu instances.
        /// </summary>
        static private bool CheckedForLegacyAccount = false;

        /// <summary>
        /// Passed to login by the first button and reset to empty each time the page disappears, so
        /// a value set for one visit is not carried into the next.
        /// </summary>
        public string Username;
        private bool CommingFromWaitTimeScreen;

        public MainMenu(bool commingFromWaitTimeScreen = false)
            : base("MainMenu", null)
        {
            CommingFromWaitTimeScreen = commingFromWaitTimeScreen;
            ExplanationContentArea explanationContentArea = new ExplanationContentArea();
            this.SetupContentArea(explanationContentArea, this.ResourceTypeName);
            explanationContentArea.ECALabel.FontSize = 18;
            explanationContentArea.ECALabel.Margin = new Xamarin.Forms.Thickness(30, 5, 30, 5);
            this.ContentArea = explanationContentArea;
            this.contentArea.VerticalOptions = Xamarin.Forms.LayoutOptions.Start;
            this.buttonsArea.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            this.buttonsArea.Spacing = 8;
            this.buttonsArea.Margin = new Xamarin.Forms.Thickness(20, 5, 20, 30);
            this.button.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            // Each of the three buttons fills its share of the buttons area and can wrap its label
            // onto two lines.
            this.button.button.Lines = 2;
            this.button2.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            this.button2.button.Lines = 2;
            this.button3.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            this.button3.button.Lines = 2;

            this.ButtonClicked += (object sender, BaseWizardPageButtonClickEventArgs args) =>
            {
                NorveNex.Models.ServiceRequests.AuditOnboardingEventRequest.AuditOnboardingEvent(NorveNex.Models.OnboardingEvent.ExistingUser);
                LoginController loginController = new LoginController();
                loginController.ShowLogin(Username);
            };
            this.Button2Clicked += (object sender, BaseWizardPageButtonClickEventArgs args) =>
            {
                this.ClickRegistration();
            };
            this.Button3Clicked += (object sender, BaseWizardPageButtonClickEventArgs args) =>
            {
                RegistrationController.RegistrationControllerInstance.InitiateAccountRecovery();
            };

            this.LayoutChanged += (object sender, System.EventArgs e) =>
            {
                // On tall layouts the buttons area is capped at 300 units, pinned to the top and
                // given wider margins and spacing; for example a measured height of 420 gets a
                // HeightRequest of 300.
                if(this.buttonsArea.Height > 300)
                {
                    this.buttonsArea.VerticalOptions = Xamarin.Forms.LayoutOptions.Start;
                    this.buttonsArea.HeightRequest = 300;
                    this.buttonsArea.Margin = new Xamarin.Forms.Thickness(30, 5, 30, 5);
                    this.buttonsArea.Spacing = 12;
                }
            };
        }

        /// <summary>
        /// Awaits the shared controller's registration flow; the second button's handler calls it
        /// without awaiting.
        /// </summary>
        public async System.Threading.Tasks.Task ClickRegistration()
        {
            await RegistrationController.RegistrationControllerInstance.ShowRegistration();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!CheckedForLegacyAccount)
            {
                // Legacy data is looked for only when no LatestVersionInfo record is stored.
                if (RealmManager.All<LatestVersionInfo>().Count() == 0)
                {
                    // Not awaited, so the flag below is set at once and the page keeps appearing
                    // while the check runs.
                    CheckIfLegacyUserAndLoginAsync();
                }
                CheckedForLegacyAccount = true;
            }

            if (!CommingFromWaitTimeScreen)
            {
                // Returning from the wait-time screen keeps the shared registration controller;
                // any other appearance sets it to null.
                RegistrationController.RegistrationControllerInstance = null;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleared here so the next login opened from this page starts without the previous
            // value.
            Username = "";
        }

        private async System.Threading.Tasks.Task CheckIfLegacyUserAndLoginAsync()
        {
            if (NorveNex.DependencyServices.LegacyAccountInfoMigration.IsLegacyAccountDataPresent())
            {
                // The loading screen is shown only while migration runs and is hidden before the
                // result is checked.
                await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).ShowLoadingScreen("Checking for legacy account...");
                NorveNex.Models.ServiceRequests.Security.AuthenticationResult response = await NorveNex.DependencyServices.LegacyAccountInfoMigration.MigrateAccountAsync();
                await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).HideLoadingScreen();
                // A null migration result skips the login check and leaves the user on this
                // screen.
                if (response != null)
                {
                    NorveNex.Models.Utility.LoginUtilities.CheckLoginResponse(response);
                }
            }
        }
    }
}
