/*
 * Collects a password and a new email address entered twice, checks them, and asks the service to
 * change the account's email. GetEVVORIOLabeledEntryControls builds the three entry controls and
 * keeps them in fields. Complete reads those same fields, so that method must have run first.
 * Complete runs InputIsValid, and only when it returns true does it start MakeServiceCall.
 * MakeServiceCall covers the request with a loading screen and, on success, closes the page and
 * refreshes the user's info.
 */
using System;
using System.Collections.Generic;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using NorveNex.Models.ServiceRequests.Account;
using NorveNex.Models.Utility;
using NorveNex.Models.ServiceRequests.Security;
using System.Threading;
using NorveNex.DependencyServices;

namespace NorveNex.UI.Settings
{
    class ChangeEmailPage : EVVORIOLabeledEntryListPage
    {
        /// <summary>
        /// Null until GetEVVORIOLabeledEntryControls assigns them; Complete reads their Entry text
        /// directly.
        /// </summary>
        EVVORIOLabeledEntryControl PasswordEntry;
        EVVORIOLabeledEntryControl NewEmailEntry;
        EVVORIOLabeledEntryControl ConfirmEmailEntry;
        EVVORIOLabeledEntryBase[] LabeledEntryArray = new EVVORIOLabeledEntryBase[3];

        public ChangeEmailPage() : base(null) { }

        public override void Complete()
        {
            BindingContext = this;
            // Only the password is trimmed here; both email values reach validation as typed.
            if (InputIsValid(PasswordEntry.Entry.Text?.Trim(), NewEmailEntry.Entry.Text, ConfirmEmailEntry.Entry.Text))
            {
                // MakeServiceCall is async void and is not awaited, so Complete returns at once
                // and the outcome is reported only through alerts.
                MakeServiceCall(
                    PasswordEntry.Entry.Text?.Trim(),
                    NewEmailEntry.Entry.Text?.Trim()
                );
            }
        }

        /// <summary>
        /// All missing-field messages go into one alert; for example, an empty password and an
        /// empty confirmation give one Missing Info alert listing both. The format and match checks
        /// run only when nothing is missing, and each failing path shows one alert before returning
        /// false.
        /// </summary>
        private bool InputIsValid(string password, string newEmail, string confirmEmail)
        {
            List<string> errorMessages = new List<string>();

            if (string.IsNullOrWhiteSpace(password))
            {
                errorMessages.Add(AppResources.ChangeEmail_Enter_Password);
            }

            if (string.IsNullOrWhiteSpace(newEmail))
            {
                errorMessages.Add(AppResources.ChangeEmail_Enter_New_Email);
            }

            if (string.IsNullOrWhiteSpace(confirmEmail))
            {
                errorMessages.Add(AppResources.ChangeEmail_Confirm_New_Email);
            }

            if (errorMessages.Count > 0)
            {
                var errorMessage = ErrorMessageBuilder.BuildErrorMessageFrom(errorMessages);
                // The alert is not awaited, so false is returned while it is still on screen.
                DisplayAlert(AppResources.Missing_Info, errorMessage, AppResources.Okay);
            }
            else if (!EmailUtilities.IsValidEmail(newEmail))
            {
                DisplayAlert(AppResources.ChangeEmail_Invalid_Email, AppResources.ChangeEmail_Enter_Valid_Email, AppResources.Okay);
            }
            else if (newEmail.ToLower().Trim() != confirmEmail.ToLower().Trim())
            {
                DisplayAlert(AppResources.Error, AppResources.ChangeEmail_Emails_Do_Not_Match, AppResources.Okay);
            }
            else
            {
                return true;
            }

            return false;
        }
        public async void MakeServiceCall(string password, string newEmail)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.ChangeEmail_Loading_Message);
            // The loading screen is shown before this awaited request and hidden after it, so it
            // covers the whole call.
            UpdateUserProfileResponse emailResponse = await UpdateUserProfileRequest.SendUpdateUserProfileRequest(
                password: password,
                ignorePhone: true,
                emailAddress: newEmail
            );
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            if (!emailResponse.IsError)
            {
                await DisplayAlert(AppResources.Success, AppResources.ChangeEmail_Success_Message, AppResources.Okay);
                await Navigation.PopAsync();
                // Runs after the page has been popped; a new CancellationToken is never cancelled.
                await GetUserInfoRequest.GetUserInfo(new CancellationToken());
            }
            else
            {
                // The service's own error text is shown, and the page stays open with its entries
                // unchanged.
                await DisplayAlert(AppResources.Error, emailResponse.ErrorMessage, AppResources.Okay);
            }
        }

        public override string CompleteButtonName()
        {
            return AppResources.ChangeEmail_Complete_Button_Name;
        }

        /// <summary>
        /// Creates the three controls, stores them in the fields and in the shared array, and
        /// returns that array. Calling it again replaces the controls in both places. Only the last
        /// control uses the Done return key.
        /// </summary>
        public override EVVORIOLabeledEntryBase[] GetEVVORIOLabeledEntryControls()
        {
            NavBarColor = ThemeManager.Theme.ThemeBlue;
            PasswordEntry = new EVVORIOLabeledEntryControl();
            PasswordEntry.PlaceholderText = AppResources.ChangeEmail_Password_Placeholder;
            PasswordEntry.LabelText = AppResources.ChangeEmail_Password_Label_Text;
            PasswordEntry.Entry.IsPassword = true;
            PasswordEntry.Position = 0;
            PasswordEntry.Entry.ReturnType = ReturnType.Next;
            PasswordEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            LabeledEntryArray[0] = PasswordEntry;

            NewEmailEntry = new EVVORIOLabeledEntryControl();
            NewEmailEntry.PlaceholderText =  AppResources.ChangeEmail_New_Email_Placeholder;
            NewEmailEntry.LabelText =  AppResources.ChangeEmail_New_Email_Label_Text;
            NewEmailEntry.Position = 1;
            NewEmailEntry.Keyboard = Keyboard.Email;
            NewEmailEntry.Entry.ReturnType = ReturnType.Next;
            NewEmailEntry.Entry.TextContentType = EVVORIOEntry.ContentType.EmailAddress;
            LabeledEntryArray[1] = NewEmailEntry;

            ConfirmEmailEntry = new EVVORIOLabeledEntryControl();
            ConfirmEmailEntry.PlaceholderText =  AppResources.ChangeEmail_Confirm_Email_Placeholder;
            ConfirmEmailEntry.LabelText =  AppResources.ChangeEmail_Confirm_Email_Label_Text;
            ConfirmEmailEntry.Position = 2;
            ConfirmEmailEntry.Keyboard = Keyboard.Email;
            ConfirmEmailEntry.Entry.ReturnType = ReturnType.Done;
            ConfirmEmailEntry.Entry.TextContentType = EVVORIOEntry.ContentType.EmailAddress;
            LabeledEntryArray[2] = ConfirmEmailEntry;

            return LabeledEntryArray;
        }
    }
}
