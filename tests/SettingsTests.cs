/*
 * Drives the Settings screen and the legal documents through the Phone driver, which reads the
 * screen as text lines and takes commands such as tap, answer, enter, sleep and resume. Most tests
 * sign the test account in and open Settings from Home through OnSettings; Switch and Toggle find
 * a permission switch by the label before it and read or flip it by its on-screen number. Each
 * test starts its own backend and checks what the phone shows and, where an action changes the
 * account, the backend's stored accounts.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// Settings from Home (permission switches, password, e-mail, account deletion, the hidden debug prompt) and the legal
    /// documents, through the device from a cold start against the backend's stand-in.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Fails at once if the tap does not land on SettingsPage, so every test that uses it
        /// starts from that page.
        /// </summary>
        static async Task<Phone> OnSettings(Backend backend)
        {
            var phone = await Accounts.SignInJane(backend);
            phone.Tap("button: " + Text("HomePageSettings_ButtonText"));
            Assert.Contains("page: SettingsPage", phone.Screen);
            return phone;
        }

        /// <summary>The switch that follows the label, and its state as shown.</summary>
        static (int Number, string State) Switch(Phone phone, string label)
        {
            // Skips to the first line containing the label and takes the first switch line from
            // there on; for a line read as "7. switch: on" the number is 7, the text before the
            // first dot, and the state is "on", the last word. If the label is absent FindIndex
            // gives -1, Skip(-1) starts from the top and the first switch on screen is used; with
            // no switch line at all First throws.
            var lines = phone.Screen.Split('\n').ToList();
            var line = lines.Skip(lines.FindIndex(l => l.Contains("label: " + label))).First(l => l.Contains("switch: "));
            return (int.Parse(line.Trim().Split('.')[0]), line.Trim().Split(' ').Last());
        }

        /// <summary>
        /// The number is read from the screen at the moment of the call, so the label must be
        /// showing then.
        /// </summary>
        static string Toggle(Phone phone, string label) => phone.Send("tap " + Switch(phone, label).Number);

        [Fact]
        public async Task CameraSwitchAsksTheDeviceOnceThenOffersTheSystemSettings()
        {
            await using var backend = await Backend.Start();
            using var phone = await OnSettings(backend);
            // Starts off because the camera has not been asked for yet.
            Assert.Equal("off", Switch(phone, "Enable Camera Access").State);

            Toggle(phone, "Enable Camera Access");
            // The first toggle hands the question to the device's permission prompt instead of
            // flipping the switch directly.
            Assert.Contains("[permission] Camera?", phone.Screen);
            phone.Send("answer allow");
            Assert.Equal("on", Switch(phone, "Enable Camera Access").State);

            // Decided now: the app can't take it back, it offers the system settings; No leaves the switch as it was.
            Toggle(phone, "Enable Camera Access");
            Assert.Contains("[alert] Warning: To change this, you must go to the settings", phone.Screen);
            phone.Send("answer No");
            Assert.Equal("on", Switch(phone, "Enable Camera Access").State);
            // No activity line means the system settings were not opened.
            Assert.DoesNotContain("[activity]", phone.Screen);

            Toggle(phone, "Enable Camera Access");
            phone.Send("answer Yes");
            Assert.Contains("[activity] android.settings.APPLICATION_DETAILS_SETTINGS package:", phone.Screen);
            // Sleep and resume play the return from the system settings; the switch still reads on
            // afterwards.
            phone.Send("sleep");
            phone.Send("resume");
            Assert.Equal("on", Switch(phone, "Enable Camera Access").State);

            // Refused: the switch goes back off.
            Toggle(phone, "Enable Photo Access");
            phone.Send("answer deny");
            Assert.Equal("off", Switch(phone, "Enable Photo Access").State);
        }

        [Fact]
        public async Task ChangePasswordChecksTheInputAndTheCurrentPasswordThenChangesIt()
        {
            await using var backend = await Backend.Start();
            using var phone = await OnSettings(backend);
            phone.Tap("tap: Change Password");

            // Completing the last field while all three are empty already runs the input check,
            // before any Save tap.
            phone.Send("enter " + phone.Number("entry \"Confirm Password\""));
            Assert.Contains("[alert] Missing Information: You must enter your current password, enter a new password and confirm your password", phone.Screen);
            phone.Send("answer OK");

            // Each later step changes one cause of failure at a time; fields it does not retype
            // keep their values from the step before.
            phone.Type("entry \"Enter Your Password\"", Accounts.Password);
            phone.Type("entry \"New Password\"", "short");
            phone.Type("entry \"Confirm Password\"", "short");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Invalid Password", phone.Screen);
            phone.Send("answer OK");

            phone.Type("entry \"New Password\"", "NewPass2@");
            phone.Type("entry \"Confirm Password\"", "NewPass3@");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Error: The passwords you entered do not match.", phone.Screen);
            phone.Send("answer OK");

            phone.Type("entry \"Enter Your Password\"", "Wrong1234");
            phone.Type("entry \"Confirm Password\"", "NewPass2@");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Error: Your current password is not correct.", phone.Screen);
            phone.Send("answer Ok");

            phone.Type("entry \"Enter Your Password\"", Accounts.Password);
            phone.Type("entry \"Confirm Password\"", "NewPass2@");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Success: Your password was successfully updated!", phone.Screen);
            phone.Send("answer Ok");
            Assert.Contains("page: SettingsPage", phone.Screen);
            // The change is confirmed on the backend's stored account, not only by the alert.
            var jane = backend.State.Accounts.Single(a => a.Username == Accounts.Username);
            Assert.True(NorveNex.Server.State.CheckPassword(jane, "NewPass2@"));
        }

        [Fact]
        public async Task ChangeEmailNeedsTheSameAddressTwiceAndThePassword()
        {
            await using var backend = await Backend.Start();
            using var phone = await OnSettings(backend);
            phone.Tap("tap: Change Email");

            // As with the password page, completing the last field while all are empty raises the
            // missing-information alert.
            phone.Send("enter " + phone.Number("entry \"Re-enter your new email\""));
            Assert.Contains("[alert] Missing Information: You must enter your password, enter a new email address and confirm your new email address before continuing.", phone.Screen);
            phone.Send("answer OK");

            phone.Type("entry \"Enter your password\"", Accounts.Password);
            phone.Type("entry \"Enter your new email\"", "new@example.com");
            phone.Type("entry \"Re-enter your new email\"", "other@example.com");
            phone.Tap("button: Save");
            // The mismatch text comes from the app's resources through Text, so the assertion
            // follows the resource if it changes.
            Assert.Contains("[alert] Error: " + Text("ChangeEmail_Emails_Do_Not_Match"), phone.Screen);
            phone.Send("answer OK");

            phone.Type("entry \"Enter your password\"", "Wrong1234");
            phone.Type("entry \"Re-enter your new email\"", "new@example.com");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Error: Your password is not correct.", phone.Screen);
            phone.Send("answer OK");

            phone.Type("entry \"Enter your password\"", Accounts.Password);
            phone.Type("entry \"Re-enter your new email\"", "new@example.com");
            phone.Tap("button: Save");
            Assert.Contains("[alert] Success: " + Text("ChangeEmail_Success_Message"), phone.Screen);
            phone.Send("answer OK");
            Assert.Contains("page: SettingsPage", phone.Screen);
            Assert.Equal("new@example.com", backend.State.Accounts.Single(a => a.Username == Accounts.Username).Email);
        }

        [Fact]
        public async Task DeleteAccountAfterTheWarningAndAReasonSignsOut()
        {
            await using var backend = await Backend.Start();
            using var phone = await OnSettings(backend);
            // The first tap opens the delete page from Settings, the second is that page's own
            // Delete Account action, which raises the final warning.
            phone.Tap("tap: Delete Account");
            phone.Tap("tap: Delete Account");
            Assert.Contains("[alert] Delete Account: " + Text("DeleteAccountFinalWarning"), phone.Screen);
            phone.Send("answer Cancel");
            Assert.Contains("page: DeleteAccountPage", phone.Screen);
            // Cancel leaves the account on the backend and the phone on the delete page.
            Assert.Contains(backend.State.Accounts, a => a.Username == Accounts.Username);

            phone.Tap("tap: Delete Account");
            // This time the warning is confirmed, which leads on to the reason sheet and then a
            // free-text prompt for the chosen reason.
            phone.Send("answer 1");
            Assert.Contains("[sheet] " + Text("DA_TellUsWhy"), phone.Screen);
            phone.Send("answer " + Text("DA_NotSatisfied"));
            Assert.Contains("[prompt] " + Text("DA_WhatWasTheProblem"), phone.Screen);
            phone.Send("answer too slow");

            // After the free-text reason the phone is back at the main menu and the account is
            // gone from the backend.
            Assert.Contains("page: MainMenu", phone.Screen);
            Assert.DoesNotContain(backend.State.Accounts, a => a.Username == Accounts.Username);
        }

        [Fact]
        public async Task LegalDocumentsOpenFromLoginAndFromTheHomeMenu()
        {
            await using var backend = await Backend.Start();
            // Signed out, reached from the sign-in page: the document opens for reading only,
            // without the accept button the acceptance flow shows.
            using (var signedOut = new Phone(backend))
            {
                signedOut.Tap("tap: " + Text("MainMenu_ButtonText"));
                signedOut.Tap("link: Legal Info");
                signedOut.Tap("tap: Terms of Use");
                Assert.Contains("page: LegalDocumentModal \"Terms of Use\"", signedOut.Screen);
                Assert.Contains("web: Terms of Use These terms govern", signedOut.Screen);
                Assert.DoesNotContain("button: " + Text("BaseWizardPage_AcceptText"), signedOut.Screen);
            }

            // Signed in, the same documents open from Home's toolbar menu.
            using var phone = await Accounts.SignInJane(backend);
            phone.Tap("toolbar: Menu");
            phone.Tap("button: Legal Information");
            phone.Tap("tap: Copyright Information");
            Assert.Contains("page: LegalDocumentModal \"Copyright\"", phone.Screen);
            Assert.Contains("web: Copyright ©", phone.Screen);
        }

        [Fact]
        public async Task LegalDocumentWithoutTheServerAlertsAndCloses()
        {
            await using var backend = await Backend.Start();
            using var phone = new Phone(backend);
            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            phone.Tap("link: Legal Info");
            // The backend stops only after the options page is showing, so only the document fetch
            // fails.
            await backend.App.StopAsync();

            phone.Tap("tap: Privacy Policy");
            Assert.Contains("[alert] Connection Error: Error Connecting to Service to get Legal Document", phone.Screen);
            phone.Send("answer OK");
            // After OK the modal is not left open; the options page is back.
            Assert.Contains("page: LegalInformationOptions", phone.Screen);
        }

        [Fact]
        public async Task TenthTapOnTheSettingsTitleShowsTheDebugPrompt()
        {
            await using var backend = await Backend.Start();
            using var phone = await OnSettings(backend);
            // The title is the first button the phone lists on the Settings page.
            int title = phone.Number("button: ");
            // Nine taps must raise nothing; the prompt comes on the tenth.
            for (int i = 0; i < 9; i++)
                phone.Send("tap " + title);
            Assert.DoesNotContain("[alert]", phone.Screen);
            phone.Send("tap " + title);
            Assert.Contains("[alert] Debug Menu: Do you wish to crash the app? [Crash!] [Cancel]", phone.Screen);
            phone.Send("answer Crash!");
            Assert.Contains("page: SettingsPage", phone.Screen);
            // After Crash! the phone still shows SettingsPage and nothing is left waiting.
            Assert.DoesNotContain("waiting:", phone.Screen);
        }
    }
}
