/*
 * Sends links to a device and checks which page opens, and for which patient and pharmacy. Links
 * arrive either at cold start through the link argument or as a link command while the app runs.
 * They use two forms, the app's own scheme and an https host, with or without a trailing slash.
 * Sign-in state decides the path: a signed-out start fills the login and opens the target after
 * sign-in, a locked start opens it after the lock, and a pharmacy not yet added is added first.
 * The last test reads the backend's device records to check push enrolment per pharmacy.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// Links that open the app, on the web host and the app's scheme, cold and while running, and the device's
    /// push enrolment with the server, through the device from a cold start against the backend's stand-in.
    /// </summary>
    public class LinkPushTests
    {
        /// <summary>
        /// The second pharmacy's identifier and the test patient's person ID there; links carry
        /// both, as dei and personid.
        /// </summary>
        const string MainStDei = "9531985d-5d9d-49f8-9818-e811892f902b";
        const string JaneAtMainSt = "8e81973e-0bec-47b0-b898-d190f9ebdacc";

        /// <summary>
        /// Fails with the device's whole output, not just the last screen.
        /// </summary>
        static void Shows(Phone phone, string text) => Assert.True(phone.Screen.Contains(text), $"no '{text}' in:\n{string.Join("\n", phone.Output)}");

        /// <summary>Jane, signed in on Home, with her account linked to Main St Pharmacy too, through her own record there.</summary>
        static async Task<Phone> SignInJaneAtBothPharmacies(Backend backend)
        {
            await Accounts.RegisterJane(backend);
            // Linking the second pharmacy to the patient's record after registration and before
            // sign-in lets the app see both pharmacies; register: false skips registering again.
            backend.State.Patient(Guid.Parse(Accounts.JanePatientID)).Linked.Add(Guid.Parse(MainStDei));
            return await Accounts.SignInJane(backend, register: false);
        }

        [Fact]
        public async Task LinksWhileRunningOpenTheirPageForThePatientAtThePharmacyTheyName()
        {
            await using var backend = await Backend.Start();
            using var phone = await SignInJaneAtBothPharmacies(backend);

            phone.Send($"link norvenex://messaging?dei={MainStDei}&personid={JaneAtMainSt}");
            // Opening messaging may first show its onboarding, which is skipped when present.
            if (phone.Screen.Contains("page: OnboardingController"))
                phone.Tap("sl_skipbutton");
            Shows(phone, "page: MessagingScreen");
            Shows(phone, "label: Main St Pharmacy");
            Shows(phone, "label: Jane Doe");

            // A link with no pharmacy or person opens the profile of the signed-in patient.
            phone.Send("link https://app.pharmacy-app.example/profile");
            Shows(phone, "page: ProfileMenuPage");
            Shows(phone, "for Jane.");

            phone.Send("link norvenex://reminders/");
            Shows(phone, "page: ReminderListPage");
        }

        [Fact]
        public async Task ColdStartLinkSignedOutFillsTheUsernameAndOpensAfterSignIn()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            using var phone = new Phone(backend, link: $"https://app.pharmacy-app.example/refill?dei={Accounts.LakesideDei}&username={Accounts.Username}");
            Shows(phone, "page: MainMenu");

            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            // The username from the link is already in the entry, so only the password is typed.
            Shows(phone, $"entry \"Username\": {Accounts.Username}");
            phone.Type("entry \"Password\"", Accounts.Password);
            phone.Tap("tap: Login");
            phone.Tap("tap: Turn On Notifications");
            // Uses the same prompt answers as sign-in, but the loop waits for the link's refill
            // page instead of Home.
            for (int i = 0; i < 5 && !phone.Screen.Contains("page: RefillPrepExplanationPage"); i++)
                phone.Send(phone.Screen.Contains("waiting: [permission]") ? "answer allow" : "answer 1");
            Shows(phone, "page: RefillPrepExplanationPage");
        }

        [Fact]
        public async Task ColdStartLinkSignedInOpensOnlyAfterTheLock()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            using (var first = await LockTests.SignInWithFingerprintLock(backend))
                dataDir = first.DataDir;

            // A new device on the first device's data folder starts signed in and locked, and
            // holds the link until the fingerprint is given.
            using var phone = new Phone(backend, dataDir, "norvenex://profile");
            Shows(phone, "page: BioAuthPage");
            phone.Send("answer yes");
            Shows(phone, "page: ProfileMenuPage");
        }

        [Fact]
        public async Task RegisterLinkStartsRegistrationAndAValidateLinkWithoutRegistrationSaysItWasLost()
        {
            await using var backend = await Backend.Start();
            using (var phone = new Phone(backend, link: "norvenex://register"))
                Shows(phone, "page: LegalDocumentModal \"Terms of Use\"");

            // A fresh device has no registration under way, so a validate link ends on the main
            // menu with the lost-data alert.
            using var other = new Phone(backend, link: "norvenex://validate?validationcode=AB12CD34");
            Shows(other, "page: MainMenu");
            Shows(other, $"[alert] {Text("Validate_LostData_Title")}: {Text("Validate_LostData_Desc")}");

            using var slashed = new Phone(backend, link: "https://app.pharmacy-app.example/validate/?validationcode=AB12CD34");
            Shows(slashed, "page: MainMenu");
            Shows(slashed, $"[alert] {Text("Validate_LostData_Title")}: {Text("Validate_LostData_Desc")}");
        }

        [Fact]
        public async Task LinkToAPharmacyNotYetAddedAddsItFirst()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);

            // The link names the second pharmacy, which this account has not added, so the app
            // first asks for the pharmacy and for the patient's details there.
            phone.Send($"link norvenex://refill?dei={MainStDei}&personid={JaneAtMainSt}");
            Shows(phone, "page: RegistrationLocationSelection");
            phone.Tap("item: Texas");
            phone.Tap("item: Dallas");
            phone.Tap("item: Main St Pharmacy");
            phone.Type("entry \"Enter Your Last Name Here\"", "Doe");
            phone.Type("entry \"Enter Your Birthday", "03/14/1985");
            phone.Type("entry \"Enter Your Rx Number\"", "3000201");
            phone.Tap("tap: Done");
            phone.Tap("button: Accept");
            Shows(phone, "page: RefillPrepExplanationPage");
            phone.Tap("tap: Continue");
            Shows(phone, "Rx for Jane Doe | Metformin"); // her prescription at Main St
            // The backend must now also link that pharmacy to the patient's record.
            Assert.Contains(Guid.Parse(MainStDei), backend.State.Patient(Guid.Parse(Accounts.JanePatientID)).Linked);
        }

        [Fact]
        public async Task SignInEnrolsTheDeviceTokenForEachPharmacyAndRemovingOneUnenrolsIt()
        {
            await using var backend = await Backend.Start();
            using var phone = await SignInJaneAtBothPharmacies(backend);

            // Exactly one device record has an account, the signed-in one; its Persons field lists
            // the person at each linked pharmacy.
            var device = backend.State.Devices.Values.Single(d => d["AccountID"] != null);
            Assert.False(string.IsNullOrEmpty(device["Token"]?.ToString()));
            Assert.Equal(new[] { Accounts.JanePersonID, JaneAtMainSt }, device["Persons"].AsArray().Select(p => p.ToString()).OrderBy(p => p));

            phone.Tap("button: Settings");
            phone.Tap("tap: Manage Pharmacies");
            phone.Tap("tap: Remove Pharmacy");
            // Selects the pharmacy by tapping the element numbered just before its link.
            phone.Send("tap " + (phone.Number("link: Main St Pharmacy") - 1));
            phone.Tap("tap: Remove Selected Pharmacies");
            phone.Send("answer Yes");
            Shows(phone, "[alert] Success: " + Text("RemoveMemberOrPharmacy_Pharmacy_Deleted_Successfully_Singular"));
            // The unenrolment may reach the backend after the alert, so this polls the record up
            // to 50 times, 100 ms apart, about five seconds in all.
            for (int i = 0; i < 50 && device["Persons"].AsArray().Count > 1; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { Accounts.JanePersonID }, device["Persons"].AsArray().Select(p => p.ToString()));
        }
    }
}
