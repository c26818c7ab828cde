/*
 * Shows a page that runs the device's biometric check the first time it appears and, on success,
 * stamps the authentication time, flags itself as authenticated and runs the callback given to its
 * constructor. On failure it offers Retry, which repeats the check and can show the same prompt
 * again, or Logout; OnLogoutTapped also logs out directly.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using NorveNex.Models;
using NorveNex.Models.Security;
using NorveNex.UI.Utilities;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Security
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BioAuthPage : NorveNex.UI.ReusableControls.EVVORIOThemedContentPage, ISecurityPage
    {
        private Action Completion;
        public bool HasAuthenticated()
        {
            return AuthenticatedSuccessfully;
        }
        /// <summary>
        /// Set only after a successful biometric check and read back through HasAuthenticated.
        /// </summary>
        private bool AuthenticatedSuccessfully = false;
        public BioAuthPage(Action Completion)
        {
            InitializeComponent();
            var title = AppResources.ResourceManager.GetString("BioAuthPage_Title");
            TitleLabel.Text = BuildConfiguration.BuildTitleLabelText(title);
            TitleLabel.TextColor = BuildConfiguration.BuildTitleLabelColor();
            this.Completion = Completion;
        }

        /// <summary>
        /// Guards OnAppearing so the biometric prompt is started once, not each time the page
        /// appears again.
        /// </summary>
        private bool HasShownAuthPrompt = false;
        protected override async void OnAppearing()
        {
            if (!HasShownAuthPrompt)
            {
                HasShownAuthPrompt = true;
                await Authenticate();
            }
        }

        private async Task Authenticate()
        {
            var isSuccessful = await BioAuthManager.Authenticate();

            if (isSuccessful)
            {
                // The app's last sleep-or-auth time is stamped before the page flags success and
                // hands control to Completion.
                App.Current.SetLastSleepOrAuth();
                AuthenticatedSuccessfully = true;
                Completion();
            }
            else
            {
                ShowAuthFailurePrompt();
            }
        }

        private async Task ShowAuthFailurePrompt()
        {
            

            // DisplayAlert returns true for the accept button, here Retry, and false for Logout.
            bool result = await DisplayAlert("Authentication Failed", "What would you like to do?", "Retry", "Logout");

            if (result)
            {
                // Runs the whole check again, so another failure brings this alert back.
                Authenticate();
            }
            else
            {
                await AccountManager.Logout("ShowAuthFailurePrompt");
            }
        }

        private async void OnLogoutTapped(object sender, EventArgs e)
        {
            await AccountManager.Logout("OnLogoutTapped");
        }
    }
}
