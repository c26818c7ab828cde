/*
 * Drives a screen for recovering a forgotten username or requesting a password reset, chosen by
 * the credentialPageType passed to the constructor. The constructor fills the labels and button
 * from a table indexed by that enum value. It then wires the button to performAction, which checks
 * the typed value and calls sendForgotCredentialRequest. That call shows a loading screen, sends
 * the matching request, stores the response's error text in errorText and returns whether it
 * succeeded. On Android the keyboard mode is set to Resize while the page is built and set back to
 * Pan when it disappears.
 */
using System;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models.Utility;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using NorveNex.Models.ServiceRequests.Credentials;
using Xamarin.Forms;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.UI.CredentialRecovery
{
    public partial class ForgotCredentialsPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// One set of display strings for a page mode; pageID holds the integer value of the
        /// matching credentialPageType.
        /// </summary>
        public class credentialPageInfo
        {
            public int pageID { get; set; }
            public string pageTitle { get; set; }
            public string pageDescription { get; set; }
            public string prompt { get; set; }
            public string hint { get; set; }
            public string btnText { get; set; }
            public credentialPageInfo() { }
        }

        /// <summary>
        /// The integer values (Username 0, Password 1) are used directly as indices into the
        /// pageInfo table in the constructor.
        /// </summary>
        public enum credentialPageType
        {
            Username,
            Password
        }

        /// <summary>
        /// Written by sendForgotCredentialRequest and read by performAction right after it returns,
        /// to fill the failure alert.
        /// </summary>
        public string errorText;

        public ForgotCredentialsPage(credentialPageType pageID)
        {

            InitializeComponent();

            // Resize makes the Android window shrink above the soft keyboard so the entry and
            // button stay visible; the setting applies to the whole application, which is why
            // OnDisappearing resets it.
            if (Device.RuntimePlatform == Device.Android)
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            // Entry order must match the enum values: Username (0) first, Password (1) second. A
            // new enum value without a matching entry would make the lookups below throw
            // IndexOutOfRangeException.
            credentialPageInfo[] pageInfo = new credentialPageInfo[] {
                new credentialPageInfo() { pageID = (int)credentialPageType.Username, pageTitle = "Recover Userame", pageDescription = "Enter the email address associated with your account so we can send you an email containing your username.", prompt = "Email Address", hint = "Enter Your Email Address", btnText = "Send a Recovery Email" },
                new credentialPageInfo() { pageID = (int)credentialPageType.Password, pageTitle = "Reset Password", pageDescription = "Enter the username associated with your account so we can send a temporary password for you to use.", prompt = "Username", hint = "Enter Your Username", btnText = "Request Password Reset" }
            };

            Description.Text = pageInfo[(int)pageID].pageDescription;
            TitleText.Text = pageInfo[(int)pageID].pageTitle;
            UserInput.LabelText = pageInfo[(int)pageID].prompt;
            UserInput.PlaceholderText = pageInfo[(int)pageID].hint;
            actionButton.Text = pageInfo[(int)pageID].btnText;

            // The entry text is read when the button is clicked, not when the page is built, so
            // the latest typed value is sent.
            actionButton.Clicked += delegate {
                performAction(pageID, UserInput.InnerEntry.Text);
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Puts the application-wide keyboard mode back to Pan, so other pages are not left in
            // Resize mode.
            if (Device.RuntimePlatform == Device.Android)
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

        /// <summary>
        /// Validation failures only show an alert and leave the user on this page to retry. Once a
        /// request is sent, success or failure, the alert is shown and the stack is popped to its
        /// root page.
        /// </summary>
        public async void performAction(credentialPageType pageID, string userCredential)
        {
            switch (pageID)
            {
                case credentialPageType.Username:

                    if (string.IsNullOrWhiteSpace(userCredential))
                    {
                        await DisplayAlert("Email Required", "Enter your email address to continue", "OK");
                    }
                    else if (EmailUtilities.IsValidEmail(userCredential))
                    {
                        if (await sendForgotCredentialRequest(userCredential, credentialPageType.Username))
                        {
                            await PatientPortalPrompt.Show("Account Recovery", "We will lookup any account associated with that username and if found send you an email. If you do not receive an email, you may not have an account and can attempt to register for a new account.", this);
                        }
                        else
                        {
                            await DisplayAlert("Failed to send email", errorText, "OK");
                        }
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        await DisplayAlert("Email invalid", "Enter a valid email address to continue", "OK");
                    }

                    break;
                case credentialPageType.Password:
                    // Password mode takes a username, so only a blank value is rejected; there is
                    // no format check.
                    if (string.IsNullOrWhiteSpace(userCredential))
                    {
                        await DisplayAlert("Username Required", "Enter your username to continue", "OK");
                    }
                    else
                    {
                        if (await sendForgotCredentialRequest(userCredential, credentialPageType.Password))
                        {
                            await PatientPortalPrompt.Show("Account Recovery", "We will lookup any account associated with that username and if found send you an email. If you do not receive an email, you may not have an account and can attempt to register for a new account.", this);
                        }
                        else
                        {
                            await DisplayAlert("Failed", errorText, "OK");
                        }
                        await Navigation.PopToRootAsync();
                    }
                    break;
                // Any other value, such as an out-of-range cast integer, does nothing.
                default:
                    break;
            }
        }


        /// <summary>
        /// Both branches show the same loading text; they differ only in which request type is sent
        /// with the value.
        /// </summary>
        private async Task<bool> sendForgotCredentialRequest(string value, credentialPageType forgotRequestType)
        {

            BaseResponse response = null;

            if (forgotRequestType == credentialPageType.Username)
            {
                await DependencyService.Get<ILoadingScreen>(DependencyFetchTarget.GlobalInstance).ShowLoadingScreen("Checking for account...");
                response = await ForgotUsernameRequest.RequestUsername(value);

            }
            else
            {
                await DependencyService.Get<ILoadingScreen>(DependencyFetchTarget.GlobalInstance).ShowLoadingScreen("Checking for account...");
                response = await ForgotPasswordRequest.PasswordRequest(value);
            }

            // Runs after either request completes, so one hide call covers both branches.
            await DependencyService.Get<ILoadingScreen>(DependencyFetchTarget.GlobalInstance).HideLoadingScreen();


            errorText = response.ErrorTextAdditional;
            // Success means a response came back and its IsError flag is false; the caller then
            // shows the confirmation prompt, otherwise the errorText alert.
            return response != null && response.IsError == false;
        }
    }
}
