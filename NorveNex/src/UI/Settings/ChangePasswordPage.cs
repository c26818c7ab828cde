/*
 * Collects the current password and a new password entered twice, checks them, and sends a
 * password change for the signed-in user. GetEVVORIOLabeledEntryControls fills a three-slot array
 * with masked entry controls and sets the criteria text, title and nav bar color. Complete later
 * reads that same array, so the controls must be built first. Complete strips whitespace and runs
 * CheckInput, and only on true does it start MakeServiceCall. MakeServiceCall shows a loading
 * screen around the request and closes the page on success.
 */
using NorveNex.UI.ReusableControls;
using NorveNex.Models.ServiceRequests.Credentials;
using System.Linq;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using NorveNex.Models.Utility;
using NorveNex.Models.Security.User;
using NorveNex.DependencyServices;

namespace NorveNex.UI.Settings
{
    class ChangePasswordPage : EVVORIOLabeledEntryListPage
    {
        /// <summary>
        /// Slot order matters: Complete reads index 0 as the current password, 1 as the new
        /// password and 2 as the confirmation.
        /// </summary>
        EVVORIOLabeledEntryBase[] LabeledEntryArray = new EVVORIOLabeledEntryBase[3];

        public ChangePasswordPage() : base(null) { }

        public override void Complete()
        {
            // Every whitespace character is removed, not just leading and trailing ones, so " pa
            // ss " becomes "pass". Null, empty and whitespace-only text all end as "", which
            // CheckInput reports as missing.
            string currentPass = string.IsNullOrEmpty(LabeledEntryArray[0].Entry.Text) ? "" : new string(LabeledEntryArray[0].Entry.Text.Where(c => !Char.IsWhiteSpace(c)).ToArray());
            string newPass = string.IsNullOrEmpty(LabeledEntryArray[1].Entry.Text) ? "" : new string(LabeledEntryArray[1].Entry.Text.Where(c => !Char.IsWhiteSpace(c)).ToArray());
            string confirmPass = string.IsNullOrEmpty(LabeledEntryArray[2].Entry.Text) ? "" : new string(LabeledEntryArray[2].Entry.Text.Where(c => !Char.IsWhiteSpace(c)).ToArray());

            BindingContext = this;

            if (CheckInput(currentPass, newPass, confirmPass))
            {
                // Argument order is the new password first, then the current one, matching
                // MakeServiceCall's parameters; the call is not awaited.
                MakeServiceCall(newPass, currentPass);
            };
        }

        /// <summary>
        /// Missing fields are gathered into one alert. The rule check and the match check run only
        /// when all three fields are present, and each failure shows one alert and returns false.
        /// Unlike ChangeEmailPage, the match here is case-sensitive.
        /// </summary>
        private bool CheckInput(string currentPassword, string newPassword, string confirmPassword)
        {
            List<string> errorMessages = new List<String>();

            if(currentPassword == "")
            {
                errorMessages.Add("enter your current password");
            }

            if(newPassword == "")
            {
                errorMessages.Add("enter a new password");
            }

            if(confirmPassword == "")
            {
                errorMessages.Add("confirm your password");
            }

            if(errorMessages.Count > 0)
            {
                var errorMessage = ErrorMessageBuilder.BuildErrorMessageFrom(errorMessages);
                DisplayAlert("Missing Information", errorMessage, "OK");
            }
            else if(!PasswordUtilities.IsValidPassword(newPassword))
            {
                DisplayAlert("Invalid Password", "Please enter a valid password.", "OK");
            }
            else if(newPassword != confirmPassword)
            {
                DisplayAlert("Error", "The passwords you entered do not match.", "OK");
            }
            else
            {
                return true;
            }
            return false;
        }

        public async void MakeServiceCall(string newPass, string currentPass)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Changing Password...");
            // The user ID is read from the current session, so a session with user data must exist
            // when this runs.
            var passwordResponse = await ChangePasswordRequest.ChangePassword(UserSession.GetUserSession().UserData.GlobalUserID, newPass, currentPass);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            if (!passwordResponse.IsError)
            {
                await DisplayAlert("Success", "Your password was successfully updated!", "Ok");
                await Navigation.PopAsync();
            }
            else
            {
                // On failure the service's message is shown, and the page stays open.
                await DisplayAlert("Error", passwordResponse.ErrorMessage, "Ok");
            }
        }
        
        public override string CompleteButtonName()
        {
            return "Save";
        }

        public override EVVORIOLabeledEntryBase[] GetEVVORIOLabeledEntryControls()
        {
            // This text only describes the rules; PasswordUtilities.IsValidPassword is what
            // CheckInput enforces.
            CriteriaText = "Your password must be 8 or more characters long and contain a lowercase letter, an uppercase letter, a special character, and a number.";
            NavTitle = "Change Your Password";
            NavBarColor = ThemeManager.Theme.ThemeBlue;
            EVVORIOLabeledEntryControl firstEntry = new EVVORIOLabeledEntryControl();
            firstEntry.PlaceholderText = "Enter Your Password";
            firstEntry.LabelText = "Current Password";
            firstEntry.Entry.IsPassword = true;
            firstEntry.Position = 0;
            firstEntry.Entry.ReturnType = ReturnType.Next;
            firstEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            LabeledEntryArray[0] = firstEntry;

            EVVORIOLabeledEntryControl secondEntry = new EVVORIOLabeledEntryControl();
            secondEntry.PlaceholderText = "New Password";
            secondEntry.LabelText = "New Password";
            secondEntry.Entry.IsPassword = true;
            secondEntry.Position = 1;
            secondEntry.Entry.ReturnType = ReturnType.Next;
            secondEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            LabeledEntryArray[1] = secondEntry;

            EVVORIOLabeledEntryControl thirdEntry = new EVVORIOLabeledEntryControl();
            thirdEntry.PlaceholderText = "Confirm Password";
            thirdEntry.LabelText = "Confirm Password";
            thirdEntry.Entry.IsPassword = true;
            thirdEntry.Position = 2;
            thirdEntry.Entry.IsPassword = true;
            thirdEntry.Entry.ReturnType = ReturnType.Done;
            thirdEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            LabeledEntryArray[2] = thirdEntry;
            return LabeledEntryArray;
        }
    }
}
