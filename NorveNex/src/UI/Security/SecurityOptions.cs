/*
 * Presents a wizard page offering three security choices: biometrics, a PIN code, or none. The
 * biometric button's label is set once the device reports its biometric kind, and the button is
 * hidden when there is none or when face is reported on Android. Each choice updates the stored
 * authentication type and adds or removes the current user's GlobalUserID in AccountUsingSecOpt.
 * It then runs the optional Completion callback or navigates back; the PIN choice does this only
 * after PinCreation confirms and saves the PIN.
 */
using System;
using System.Collections.Generic;
using Mobile.XamarinLib.LocalAuthentication;
using NorveNex.Framework;
using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using NorveNex.UI.Security.PinScreen;
using NorveNex.UI.Utilities;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AuthenticationType = NorveNex.Models.Security.AuthenticationType;
using LocalAuthenticationType = Mobile.XamarinLib.LocalAuthentication.AuthenticationType;

namespace NorveNex.UI.Security
{
    public class SecurityOptions : BaseWizardPage
    {
        /// <summary>
        /// Optional; when null, each choice ends by navigating back instead of calling it.
        /// </summary>
        private Action Completion;

        public SecurityOptions(Action Completion = null) : base("SecurityOptions", new ExplanationContentArea())
        {
            this.Completion = Completion;
            this.contentArea.VerticalOptions = LayoutOptions.Start;
            this.buttonsArea.VerticalOptions = LayoutOptions.FillAndExpand;
			this.buttonsArea.Spacing = 12;
            this.buttonsArea.Margin = new Thickness(20, 5, 20, 15);
            this.button.VerticalOptions = LayoutOptions.FillAndExpand;

            this.button2.VerticalOptions = LayoutOptions.FillAndExpand;
            this.button3.VerticalOptions = LayoutOptions.FillAndExpand;

            this.button2.IsVisible = true;
            this.button2.TitleText = "Use a PIN Code";

            this.button3.IsVisible = true;
            this.button3.TitleText = "None";

            this.button.Clicked += Biometric;
            this.button2.Clicked += Pin;
            this.button3.Clicked += None;

            SetOrRemoveBiometricButton();
            // Runs on every layout pass; once the buttons area grows taller than 300 it is pinned
            // to the top at 300 high with wider margins, so the buttons stop stretching to fill
            // the space.
            this.LayoutChanged += new EventHandler((sender, e) =>
            {
                if (this.buttonsArea.Height > 300)
                {
                    this.buttonsArea.VerticalOptions = LayoutOptions.Start;
                    this.buttonsArea.HeightRequest = 300;
                    this.buttonsArea.Margin = new Thickness(30, 30, 30, 5);
                    this.buttonsArea.Spacing = 12;
                }
            });
        }

        /// <summary>
        /// Filled by SetOrRemoveBiometricButton and read by Biometric to pick its wording; until
        /// that lookup finishes it holds the enum's default value.
        /// </summary>
        public LocalAuthenticationType authType { get; set; }

        /// <summary>
        /// Called from the constructor without being awaited, so the page can show before the
        /// button's label or visibility is settled.
        /// </summary>
        public async void SetOrRemoveBiometricButton()
        {
            LocalAuthenticationType authType = await Mobile.XamarinLib.LocalAuthentication.Authentication.GetAuthenticationTypeAsync();

            this.authType = authType;

            switch (this.authType)
            {
                case LocalAuthenticationType.Fingerprint:
                    this.button.TitleText = (Device.RuntimePlatform == "iOS" ? AppResources.SecurityOptions_UseTouchID : AppResources.SecurityOptions_UseFingerprint);
                    break;
                // Face is offered only on iOS, as Face ID; on Android the button is hidden and on
                // other platforms its label is left unchanged.
                case LocalAuthenticationType.Face:
                    if (Device.RuntimePlatform == "Android")
                        this.button.IsVisible = false;
                    else if (Device.RuntimePlatform == "iOS")
                        this.button.TitleText = AppResources.SecurityOptions_UseFaceID;
                    break;
                case LocalAuthenticationType.None:
                    this.button.IsVisible = false;
                    break;
            }

        }

        /// <summary>
        /// Any type other than Fingerprint is worded as Face ID.
        /// </summary>
        private async void Biometric(object sender, EventArgs e)
        {
            string authTypeStr;
            if (authType == LocalAuthenticationType.Fingerprint)
                authTypeStr = (Device.RuntimePlatform == "iOS" ? AppResources.SecurityOptions_TouchID : AppResources.SecurityOptions_Fingerprint);
            else
                authTypeStr = AppResources.SecurityOptions_FaceID;
            // The type is saved only when the library reports biometrics available; otherwise
            // nothing is saved and the user is asked whether to open the device settings.
            if (await Mobile.XamarinLib.LocalAuthentication.Authentication.IsAvailableAsync())
            {
                // The Android fingerprint wording is swapped in only here, so the not-set-up alert
                // below keeps the plain fingerprint text.
                if (authType == LocalAuthenticationType.Fingerprint && Device.RuntimePlatform == "Android")
                    authTypeStr = AppResources.SecurityOptions_YourFingerprint;


                AuthenticationSettings.SetAuthenticationType(AuthenticationType.BioAuthentication);

                // The message joins two resource fragments around the type name.
                await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SecurityOptions_Biometric1 + authTypeStr + AppResources.SecurityOptions_Biometric2, AppResources.Okay);

                AccountUsingSecOpt.Add(UserSession.GetUserSession().UserData.GlobalUserID);
                
                if(Completion != null)
                {
                    Completion?.Invoke();
                }
                else
                {
                    Navigation.PopAsync();
                }
            }
            else
            {
                if (await DisplayAlert(authTypeStr + AppResources.SecurityOptions_BioAuthNotSetup_Title, authTypeStr + AppResources.SecurityOptions_BioAuthNotSetup_Desc, "Yes", "No"))
                    DeviceUtilities.GoToDeviceSettings();
            }
        }

        private async void Pin(object sender, EventArgs e)
        {
            // Chooses the PinCreation mode: ChangePin when a PIN is already the stored type,
            // CreatePin otherwise.
            bool pinAlreadySet = await AuthenticationSettings.GetAuthenticationType() == AuthenticationType.Pin;

            // Captured before PinCreation is pushed, so the later PopToPage targets the page that
            // was beneath this one at that moment.
            Page homePage = ContentPageUtilities.GetPageUnderneathCurrent();

            // true gives PinCreation a back button; this callback runs only once the PIN has been
            // confirmed and saved there.
            await App.Current.MainPage.Navigation.PushAsync(new PinCreation((pinAlreadySet ? PinCreation.PinCreationPages.ChangePin : PinCreation.PinCreationPages.CreatePin), true, async () =>
            {
                 await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SecurityOptions_Pin, AppResources.Okay);

                AccountUsingSecOpt.Add(UserSession.GetUserSession().UserData.GlobalUserID);
                if (Completion != null)
                {
                    Completion?.Invoke();
                }
                else
                {
                    ContentPageUtilities.PopToPage(homePage);
                }
            }));
        }

        private async void None(object sender, EventArgs e)
        {
            // If security is already off, the user only sees a notice and the record is cleared;
            // otherwise they are asked first, and Cancel leaves everything unchanged.
            if (await AuthenticationSettings.GetAuthenticationType() == AuthenticationType.None)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.SecurityOptions_NoSecuritySet_Title, AppResources.SecurityOptions_NoSecuritySet_Desc, AppResources.Okay);
                AccountUsingSecOpt.Remove(UserSession.GetUserSession().UserData.GlobalUserID);
                if (Completion != null)
                {
                    Completion?.Invoke();
                }
                else
                {
                    Navigation.PopAsync();
                }
            }
            else
            {
                if (await App.Current.MainPage.DisplayAlert(AppResources.SecurityOptions_DisableSecurity_Title, AppResources.SecurityOptions_DisableSecurity_Desc, AppResources.Disable, AppResources.Cancel))
                {
                    // The record is removed before the type is set to None, and the callback or
                    // the pop happens only after the confirmation alert is dismissed.
                    AccountUsingSecOpt.Remove(UserSession.GetUserSession().UserData.GlobalUserID);
                    AuthenticationSettings.SetAuthenticationType(AuthenticationType.None);
                    await App.Current.MainPage.DisplayAlert(AppResources.SecurityOptions_SecurityDisabled_Title, AppResources.SecurityOptions_SecurityDisabled_Desc, AppResources.Okay);
                    if (Completion != null)
                    {
                        Completion?.Invoke();
                    }
                    else
                    {
                        Navigation.PopAsync();
                    }
                }
            }
        }
    }
}
