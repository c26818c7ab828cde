/*
 * Drives a signed-in device through Home and a patient's health information, and checks each
 * screen's text against the backend's records. Most tests start a fresh backend and change the
 * patient's record in its state before sign-in, so the device fetches the change. They then tap
 * through pages by the text of their elements. ProfileMenu stops on the profile menu. SubmitRefill
 * puts a refill in progress through HTTP as the signed-in account, and the device shows it only
 * after it comes back from sleep.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using NorveNex.Server;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// Home after sign-in (dashboard card, menu, unread count, pharmacy state), the refills in progress from its card,
    /// and a patient's health information (menu, medications, allergies, vaccines, care team, insurance), on the device.
    /// </summary>
    public class HomeProfileTests
    {
        /// <summary>
        /// Serves as the refill's RequestIdentifier, as the key for finding the prescription in the
        /// backend's record, and as the suffix of its cached image file name.
        /// </summary>
        const string LisinoprilRxId = "7f150524-34b9-45df-9e77-69b10f4205b4";

        /// <summary>
        /// Returns the backend's own record, so edits made through it before sign-in are what the
        /// device later loads.
        /// </summary>
        static Patient Jane(Backend backend) => backend.State.Patient(Guid.Parse(Accounts.JanePatientID));

        /// <summary>Signed in as Jane, then Health Information: one pharmacy and one patient lead straight to her profile menu.</summary>
        static async Task<Phone> ProfileMenu(Backend backend)
        {
            var phone = await Accounts.SignInJane(backend);
            phone.Tap("button: " + Text("HomePageHealthInfo_ButtonText"));
            Assert.Contains("page: ProfileMenuPage", phone.Screen);
            return phone;
        }

        /// <summary>A refill of Lisinopril at Lakeside, through the route the app's SubmitRefillRequest uses.</summary>
        static async Task SubmitRefill(Backend backend)
        {
            using var http = new HttpClient { BaseAddress = new Uri(backend.BaseUrl + "/services/") };
            var login = await http.PostAsJsonAsync("Account/Login", new { Accounts.Username, Accounts.Password });
            // The login response's Token becomes the bearer header; if the response has no Token
            // property, GetProperty throws and the test fails here.
            var token = JsonDocument.Parse(await login.Content.ReadAsStringAsync()).RootElement.GetProperty("Token").GetString();
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var submitted = await http.PostAsJsonAsync($"refill/{Accounts.JanePatientID}/v1", new
            {
                CreatedByDeviceID = "test",
                Requests = new[] { new { NorveNexPatientID = Accounts.JanePatientID, DataExchangeIdentifier = Accounts.LakesideDei, RequestIdentifier = LisinoprilRxId, ConveyanceType = 1 } },
            });
            submitted.EnsureSuccessStatusCode();
            // Confirms that the backend itself holds the refill as In Progress before any screen
            // is checked.
            Assert.Contains(backend.State.Refills, r => r.RxId == LisinoprilRxId && r.Status == "In Progress");
        }

        [Fact]
        public async Task HomeShowsTheDefaultOrServiceCardTheUnreadCountThePharmacyStateAndAMenuToEveryFeature()
        {
            await using var backend = await Backend.Start();
            // Posting a pharmacist reply before sign-in gives Home one unread message, hence the
            // singular button text below.
            using var http = new HttpClient();
            (await http.PostAsJsonAsync(backend.BaseUrl + "/messaging/Messaging/Test/PharmacistReply",
                new { PatientID = Accounts.JanePatientID, LocationDEI = Accounts.LakesideDei, Body = "Your refill is ready." })).EnsureSuccessStatusCode();
            using var phone = await Accounts.SignInJane(backend);

            Assert.Contains("image: File: " + Text("HomePage_ImageSource"), phone.Screen);
            Assert.Contains("button: 1 " + Text("HomePageMessaging_Singular_ButtonText"), phone.Screen);
            // The pharmacy button may show either the open or the closed text, so the pattern
            // accepts both.
            Assert.Matches("button: " + Text("HomePagePharmacy_ButtonText") + " / (" + Text("HomePagePharmacy_OpenText") + "|" + Text("HomePagePharmacy_ClosedText") + ")", phone.Screen);

            phone.Tap("toolbar: " + Text("HomePage_MenuButtonText"));
            // With the toolbar menu open, every feature's menu button must be listed; the loop
            // checks each key in turn.
            foreach (var item in new[] { "HealthInformation", "MedicationList", "Allergies", "Insurance", "HealthCareTeam", "Messages", "Refills", "Reminders",
                                         "AddPatient", "AddPharmacy", "SecurityOptions", "Settings", "LegalInfo", "Logout" })
                Assert.Contains("button: " + Text($"HomePage_{item}_MenuButton"), phone.Screen);

            // A service notice takes the card when the app comes back, and a new reply counts once the sync ends.
            backend.State.Config.ServiceStatus["Status"] = 4;
            backend.State.Config.ServiceStatus["StatusMessage"] = "Refills are delayed today.";
            (await http.PostAsJsonAsync(backend.BaseUrl + "/messaging/Messaging/Test/PharmacistReply",
                new { PatientID = Accounts.JanePatientID, LocationDEI = Accounts.LakesideDei, Body = "It is in bag 12." })).EnsureSuccessStatusCode();
            // Each command returns only after the device answers, so the screen after resume is
            // already in phone.Screen for the next assertion.
            phone.Send("sleep", "resume");
            Assert.Contains("label: Refills are delayed today.", phone.Screen);
            // Two replies are now unread, which switches the button to its plural text; the
            // one-second wait returns a fresh screen once the sync has had time to finish.
            Assert.Contains("button: 2 " + Text("HomePageMessaging_Plural_ButtonText"), phone.Send("wait 1"));
            // The service notice replaces the default image on the card.
            Assert.DoesNotContain("image: File: " + Text("HomePage_ImageSource"), phone.Screen);
        }

        [Fact]
        public async Task TheRefillCardListsTheRefillsInProgressByPharmacy()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            // The refill is made after the device reached Home, so the card shows it only after
            // the resume below.
            await SubmitRefill(backend);

            phone.Send("sleep", "resume");
            Assert.Contains("label: 1 refill in progress", phone.Screen);
            phone.Tap("button: View refills");

            Assert.Contains("page: RefillInProgressListPage", phone.Screen);
            Assert.Contains("group: Lakeside Pharmacy", phone.Screen);
            // The item joins patient, drug, update time and status with bars; the time is left
            // open because it depends on when the test runs.
            Assert.Matches(@"item: Rx for Jane Doe \| Lisinopril 10 mg tablet \| Last updated on .* \| In Progress", phone.Screen);

            // Tapping the question-mark image shows the refills-at-location text filled in with
            // the pharmacy's name.
            phone.Tap("image: File: ic_blue_question_mark.png");
            Assert.Contains("label: " + string.Format(Text("RefillMedicationSelectionPage_RefillsAtLocation"), "Lakeside Pharmacy"), phone.Screen);
        }

        [Fact]
        public async Task TheProfileMenuNamesThePatientAndItsLastUpdate()
        {
            await using var backend = await Backend.Start();
            using var phone = await ProfileMenu(backend);

            Assert.Contains("label: " + Text("Profile_Page_Explanation_Beginning") + "Jane", phone.Screen);
            foreach (var key in new[] { "Profile_Page_Medications", "Profile_Page_Allergies", "Profile_Page_Vaccines", "Profile_Page_Healthcare_Team", "Profile_Page_Insurance" })
                Assert.Contains("tap: " + Text(key), phone.Screen);
            // Registration and sign-in happen during the test, so the last update reads as today,
            // with a 12-hour clock time.
            Assert.Matches(@"label: Last updated: Today \d{1,2}:\d\d [AP]M", phone.Screen);
        }

        [Fact]
        public async Task TheMedicationListOpensDetailsWhoseImageIsCachedEncrypted()
        {
            await using var backend = await Backend.Start();
            // Declared outside the first phone's using block so that the cache can be read after
            // that device has quit.
            var dataDir = "";
            using (var phone = await Accounts.SignInJane(backend))
            {
                dataDir = phone.DataDir;
                phone.Tap("toolbar: " + Text("HomePage_MenuButtonText"));
                phone.Tap("button: " + Text("HomePage_MedicationList_MenuButton"));
                // Checks that the three medications appear in alphabetical order, allowing any
                // lines between them.
                Assert.Matches(@"item: Amoxicillin[^\n]*\n(.*\n)*.*item: Atorvastatin[^\n]*\n(.*\n)*.*item: Lisinopril", phone.Screen);

                phone.Tap("item: Lisinopril");
                Assert.Contains("page: MedicationDetailsPage", phone.Screen);
                Assert.Contains("label: Description: Yellow round tablet", phone.Screen);
                Assert.Contains("label: Side 1: L10", phone.Screen);
                Assert.Contains("label: LISINOPRIL 10 MG TABLET", phone.Screen);
                Assert.Contains("image: Xamarin.Forms.StreamImageSource", phone.Screen);
            }

            var rx = Jane(backend).Prescriptions.First(p => p["RxId"].ToString() == LisinoprilRxId);
            var cached = File.ReadAllBytes(Path.Combine(dataDir, "cache", "MedicationImages", "rxImage" + LisinoprilRxId));
            // The cached bytes differ from the server's decoded image, so the file is not stored
            // as received.
            Assert.NotEqual(Convert.FromBase64String(rx["Image"].ToString()), cached);

            // The server has no image any more: the details show the one cached.
            rx.Remove("Image");
            // A new device on the same data folder starts signed in on Home, since no lock was
            // set, so it can open the menu straight away.
            using (var phone = new Phone(backend, dataDir))
            {
                phone.Tap("toolbar: " + Text("HomePage_MenuButtonText"));
                phone.Tap("button: " + Text("HomePage_MedicationList_MenuButton"));
                phone.Tap("item: Lisinopril");
                Assert.Contains("image: Xamarin.Forms.StreamImageSource", phone.Screen);
            }
        }

        [Fact]
        public async Task AllergiesListTheOnesAtThePatientsPharmacy()
        {
            await using var backend = await Backend.Start();
            using var phone = await ProfileMenu(backend);
            phone.Tap("tap: " + Text("Profile_Page_Allergies"));

            Assert.Contains("page: AllergiesPage", phone.Screen);
            Assert.Contains("item: Penicillin | Hives", phone.Screen);
            Assert.Contains("item: Sulfa drugs | Rash", phone.Screen);
            Assert.DoesNotContain("No allergies on file.", phone.Screen);
        }

        [Fact]
        public async Task VaccinesAreSortedByNameWithTheirDueDates()
        {
            await using var backend = await Backend.Start();
            using var phone = await ProfileMenu(backend);
            phone.Tap("tap: " + Text("Profile_Page_Vaccines"));

            Assert.Contains("page: VaccinePage", phone.Screen);
            // Influenza must come before Tdap, and its line must name the pharmacy as the source;
            // Tdap's line ends with the overdue marker.
            Assert.Matches(@"item: Influenza \(flu\)[^\n]*Source: Lakeside Pharmacy\n(.*\n)*.*item: Tdap[^\n]*\(Overdue\)", phone.Screen);
        }

        [Fact]
        public async Task APatientWithoutAllergiesOrVaccinesShowsTheEmptyStates()
        {
            await using var backend = await Backend.Start();
            // Both lists are emptied before sign-in, so the device's first load finds nothing.
            Jane(backend).Allergies.Clear();
            Jane(backend).Vaccines.Clear();
            using var phone = await Accounts.SignInJane(backend);
            phone.Tap("toolbar: " + Text("HomePage_MenuButtonText"));
            phone.Tap("button: " + Text("HomePage_Allergies_MenuButton"));
            Assert.Contains("label: No allergies on file.", phone.Screen);

            // A second device on the same data folder starts signed in on Home, where the Health
            // Information button leads to vaccines.
            using var again = new Phone(backend, phone.DataDir);
            again.Tap("button: " + Text("HomePageHealthInfo_ButtonText"));
            again.Tap("tap: " + Text("Profile_Page_Vaccines"));
            Assert.Contains("label: " + Text("Vaccines_Page_No_Vaccines_LabelText"), again.Screen);
        }

        [Fact]
        public async Task TappingACareTeamMemberDialsTheNumberWithItsExtensionOrAlertsWithoutANumber()
        {
            await using var backend = await Backend.Start();
            // Clearing one member's number before sign-in leaves the list with one member to dial
            // and one without a number.
            Jane(backend).CareTeam[0]["PhoneNumber"] = null;
            using var phone = await ProfileMenu(backend);
            phone.Tap("tap: " + Text("Profile_Page_Healthcare_Team"));

            phone.Tap("tap: Dr. Maria Lopez, Cardiology | (612) 555-0177 Ext. 12");
            // The number is dialled as its digits, with the extension after a comma; the brackets,
            // spaces and Ext. label are dropped.
            Assert.Contains("[open] tel:6125550177,12", phone.Screen);

            phone.Tap("tap: Dr. Alan Smith");
            Assert.Contains("[alert] " + Text("HealthcareTeam_Page_No_Phone_Number_Title"), phone.Screen);
            // A member without a number only raises an alert, and no tel link is opened.
            Assert.DoesNotContain("[open] tel:", phone.Screen);
        }

        [Fact]
        public async Task InsuranceListsThePlanAndHidesTheNoInsuranceLabel()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            phone.Tap("toolbar: " + Text("HomePage_MenuButtonText"));
            phone.Tap("button: " + Text("HomePage_Insurance_MenuButton"));

            Assert.Contains("page: InsurancePage", phone.Screen);
            Assert.Contains("item: BlueRiver Health PPO Member ID BRH123456789", phone.Screen);
            Assert.DoesNotContain("No insurance on file.", phone.Screen);
        }
    }
}
