/*
 * Shows a choice between username and password recovery; each button pushes a
 * ForgotCredentialsPage set to the matching mode onto the navigation stack.
 */
using System;
using NorveNex.UI.ReusableControls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.CredentialRecovery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotCredentialsSelection :EVVORIOThemedContentPage
    {

        public ForgotCredentialsSelection()
        {
            // Must run before the handlers are attached, because this call creates the
            // ForgotUsername and ForgotPassword buttons from the XAML.
            InitializeComponent();

            ForgotUsername.Clicked += async (sender, args) =>
            {
                await Navigation.PushAsync(new ForgotCredentialsPage(ForgotCredentialsPage.credentialPageType.Username));
            }; ;
            ForgotPassword.Clicked += async (sender, args) =>
            {
                await Navigation.PushAsync(new ForgotCredentialsPage(ForgotCredentialsPage.credentialPageType.Password));
            }; ;
        }

    }
}
