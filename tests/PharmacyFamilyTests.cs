/*
 * End-to-end tests of a pharmacy's details page and of managing pharmacies and family members from
 * Settings, each starting its own backend and signed-in phone. Tests change seeded patients
 * directly through backend.State to link them to a second pharmacy or to the signed-in account,
 * and some then dispose the phone and open a new one on the same data directory so the app loads
 * the changes. Helpers find a seeded patient by first name, open a Manage page in Settings, and
 * fill in the patient verification form. Assertions check the phone's screen or a tap's output
 * together with the backend's patient records, which the app's actions change.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NorveNex.Server;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// A pharmacy's details and the ways to reach it, and growing or shrinking Jane's account from Settings:
    /// a family member verified by prescription, another pharmacy found by state and city.
    /// </summary>
    public class PharmacyFamilyTests
    {
        /// <summary>
        /// Location ID of the second pharmacy; tests add it to patients' Linked lists and compare
        /// it with a sent message's Dei.
        /// </summary>
        static readonly Guid MainStDei = Guid.Parse("9531985d-5d9d-49f8-9818-e811892f902b");

        /// <summary>
        /// First() fails the test when no seeded patient has that first name; the tests read and
        /// change server-side data through the returned record.
        /// </summary>
        static Patient Person(Backend backend, string firstName) => backend.State.Seed.Patients.First(p => p.FirstName == firstName);

        static void Manage(Phone phone, string what)
        {
            // Starts from Home's Settings button, so callers must be on Home.
            phone.Tap("button: Settings");
            phone.Tap("tap: Manage " + what);
            Assert.Contains("page: ManagePharmaciesAndPatients", phone.Screen);
        }

        static void Verify(Phone phone, string lastName, string bornOn, string rx)
        {
            Assert.Contains("page: PatientVerificationPage", phone.Screen);
            // Fields are found by placeholder text; the birthday entry matches by prefix because
            // its quote is left open.
            phone.Type("entry \"Enter Your Last Name Here\"", lastName);
            phone.Type("entry \"Enter Your Birthday", bornOn);
            phone.Type("entry \"Enter Your Rx Number\"", rx);
            // Done submits the form; the caller checks the alert or page that follows.
            phone.Tap("tap: Done");
        }

        [Fact]
        public async Task PharmacyDetailsShowOpenNowTheMapAndEveryWayToReachIt()
        {
            await using var backend = await Backend.Start();
            // The phone is where its pharmacy is: the app reads today's hours by the phone's clock.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // TZ is set only while the phone starts, so the app takes the pharmacy's zone; the
            // finally restores the runner's value even when sign-in fails.
            Environment.SetEnvironmentVariable("TZ", "America/Chicago");
            Phone started;
            try { started = await Accounts.SignInJane(backend); }
            finally { Environment.SetEnvironmentVariable("TZ", zone); }
            using var phone = started;

            // Open or Closed comes from State.Status on the pharmacy record, so the expected
            // button label matches whatever time the test runs.
            var open = State.Status(backend.State.Pharmacy(Guid.Parse(Accounts.LakesideDei))).State != "Closed";
            phone.Tap("button: Pharmacy / " + (open ? "Open" : "Closed"));
            Assert.Contains("page: StandalonePharmacyInfoPage", phone.Screen);
            Assert.Contains("label: Mon - Fri: 8:00 AM - 8:00 PM", phone.Screen);
            // Tap returns the output it caused, so each contact intent is checked on the tap
            // itself.
            Assert.Contains("[sms] to 6125550101", phone.Tap("tap: Text Lakeside Pharmacy"));
            Assert.Contains("[open] tel:6125550100", phone.Tap("tap: Call Lakeside Pharmacy"));
            Assert.Contains("[open] geo:0,0?q=210 Lake St Suite 4+Minneapolis MN", phone.Tap("tap: Go to Lakeside Pharmacy"));
            Assert.Contains("raw_contacts name=Lakeside Pharmacy phone=6125550100 secondary_phone=6125550101", phone.Tap("tap: Add to Contacts"));

            // The chat's "more information": the map at the pharmacy, its e-mail and web site.
            phone.Tap("tap: Message Lakeside Pharmacy");
            if (phone.Screen.Contains("page: OnboardingController"))
                phone.Tap("image button: File: sl_skipbutton");
            phone.Tap("image button: File: ic_info.png");
            Assert.Contains("page: MessagingPharmacyInfoPage \"Lakeside Pharmacy\"", phone.Screen);
            Assert.Contains("map: 44.9778, -93.265", phone.Screen);
            Assert.Contains("[open] mailto:care@lakeside.pharmacy.example?subject=Question%20from%20NorveNex%20Patient", phone.Tap("item: care@"));
            Assert.Contains("[open] https://lakeside.pharmacy.example", phone.Tap("item: https://lakeside"));

            // Jane and Sam at Main St Pharmacy too: its page and Home open Main St's conversation, under Jane's record there.
            var jane = Person(backend, "Jane");
            jane.Linked.Add(MainStDei);
            var sam = Person(backend, "Sam");
            sam.GroupOwnerID = Guid.Parse(Accounts.JanePatientID);
            sam.Linked.AddRange(new[] { Guid.Parse(Accounts.LakesideDei), MainStDei });
            // A new Phone over the same data directory starts the app again, still signed in, and
            // it loads the links added above.
            phone.Dispose();
            using var again = new Phone(backend, phone.DataDir);
            again.Tap("button: Messages");
            // With two pharmacies, conversations are listed per person and pharmacy; choosing Main
            // St must show that pharmacy's header.
            Assert.Contains("label: Main St Pharmacy", again.Tap("tap: Jane Doe (Main St Pharmacy)"));
            again.Type("editor", "Is my order in?");
            again.Tap("ic_send_arrow");
            var sent = backend.State.Messages.Single(m => m.Json["Body"]?.GetValue<string>() == "Is my order in?");
            // The message goes to Main St and names the patient's record there, not her Lakeside
            // ID.
            Assert.Equal((MainStDei, jane.RecordAt(MainStDei).PioneerPersonID.ToString()), (sent.Dei, sent.AboutPersonID));
            // The reply goes in through the server's route method directly instead of over HTTP;
            // its out value is ignored.
            MessagingRoutes.PharmacistReply(backend.State, new JsonObject { ["PatientID"] = Accounts.JanePatientID, ["LocationDEI"] = MainStDei.ToString(), ["Body"] = "Ready at 3." }, out _);
            // Sleep and resume make the open conversation show the new reply without a push.
            Assert.Contains("label: Ready at 3.", again.Send("sleep", "resume"));
            again.Send("back");
            // The Lakeside conversation must not show Main St's reply.
            Assert.DoesNotContain("Ready at 3.", again.Tap("tap: Jane Doe (Lakeside Pharmacy)"));
            again.Send("back", "back");
            again.Tap("button: Pharmacies");
            again.Tap("tap: Main St Pharmacy");
            again.Tap("tap: Message Main St Pharmacy");
            // Entering from Main St's page opens that pharmacy's conversation, which holds the
            // reply.
            Assert.Contains("label: Ready at 3.", again.Tap("tap: Jane Doe"));
        }

        [Fact]
        public async Task FamilyMemberIsAddedByLastNameBirthDateAndPrescriptionAndRemoved()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            var sam = Person(backend, "Sam");

            Manage(phone, "Patients");
            phone.Tap("tap: Add Family Member");
            phone.Tap("tap: Add Family Member");
            // Right last name and birth date but the wrong Rx: no patient is found and Sam stays
            // unowned.
            Verify(phone, "Lee", "07/04/2010", "7654321");
            Assert.Contains("[alert] Error: We could not find a patient", phone.Screen);
            Assert.Null(sam.GroupOwnerID);
            phone.Send("answer OK");
            // Only the Rx field is retyped; the other fields keep their values.
            phone.Type("entry \"Enter Your Rx Number\"", "1234567");
            Assert.Contains("[alert] Success: Successfully Added Patient!", phone.Tap("tap: Done"));
            // Success sets Sam's group owner to the signed-in patient on the server.
            Assert.Equal(Guid.Parse(Accounts.JanePatientID), sam.GroupOwnerID);
            phone.Send("answer Ok");

            // Jane and Sam are at Main St Pharmacy too: Sam is removed from Lakeside only, then from Main St.
            Person(backend, "Jane").Linked.Add(MainStDei);
            sam.Linked.Add(MainStDei);
            phone.Dispose();
            using var again = new Phone(backend, phone.DataDir);
            again.Tap("button: Settings");
            again.Tap("tap: Manage Patients");
            again.Tap("tap: Lakeside Pharmacy");
            again.Tap("tap: Remove Family Member");
            Assert.Contains("link: Sam Lee", again.Screen);
            again.Tap("tap: Remove Selected Family Members");
            // Removing with nothing selected warns and removes nothing.
            Assert.Contains("[alert] " + Text("Warning") + ": " + Text("RemoveMemberOrPharmacy_NoPatientSelected"), again.Screen);
            again.Send("answer OK");
            // The tap goes to the item just before the name's number, which these tests use to
            // select that row.
            again.Send("tap " + (again.Number("link: Jane Doe") - 1));
            Assert.Contains("[alert] Error: " + Text("RemoveMemberOrPharmacy_PrimaryPatient"), again.Screen);
            again.Send("answer OK");
            again.Send("tap " + (again.Number("link: Sam Lee") - 1));
            again.Tap("tap: Remove Selected Family Members");
            // Answering Yes confirms the removal prompt.
            Assert.Contains("[alert] Success: " + Text("RemoveMemberOrPharmacy_Patient_Deleted_Successfully"), again.Send("answer Yes"));
            Assert.DoesNotContain("link: Sam Lee", again.Send("answer OK"));
            // Removal at Lakeside drops only that link: the owner stays and Main St is the single
            // link left.
            Assert.Equal((Guid.Parse(Accounts.JanePatientID), MainStDei), (sam.GroupOwnerID.Value, sam.Linked.Single()));
            again.Send("back", "back", "back", "back");
            Assert.Contains("tap: Sam Lee (Main St Pharmacy)", again.Tap("button: Messages"));
            Assert.DoesNotContain("Sam Lee (Lakeside", again.Screen);
            // The tap's output decides whether the tutorial must be skipped.
            if (again.Tap("tap: Sam Lee (Main St Pharmacy)").Contains("page: OnboardingController"))
                again.Tap("image button: File: sl_skipbutton");
            Assert.Contains("label: Sam Lee", again.Screen);
            again.Send("back", "back");
            again.Tap("button: Settings");
            again.Tap("tap: Manage Patients");
            again.Tap("tap: Main St Pharmacy");
            again.Tap("tap: Remove Family Member");
            again.Send("tap " + (again.Number("link: Sam Lee") - 1));
            again.Tap("tap: Remove Selected Family Members");
            Assert.DoesNotContain("link: Sam Lee", again.Send("answer Yes", "answer OK"));
            // Removed at the last pharmacy, Sam loses the owner and every link.
            Assert.Null(sam.GroupOwnerID);
            Assert.Empty(sam.Linked);
        }

        [Fact]
        public async Task VerificationRefusesMissingFieldsALetteredRxAndAnImpossibleBirthDate()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            Manage(phone, "Patients");
            phone.Tap("tap: Add Family Member");
            phone.Tap("tap: Add Family Member");

            // Done with every field still empty.
            phone.Tap("tap: Done");
            Assert.Contains("[alert] Missing Information:", phone.Screen);
            phone.Send("answer OK");
            // An Rx number containing a letter is refused.
            Verify(phone, "Lee", "07/04/2010", "12A4");
            Assert.Contains("[alert] Invalid Rx Number", phone.Screen);
            phone.Send("answer OK");
            // Month 13 and day 45 cannot form a date.
            Verify(phone, "Lee", "13/45/2000", "1234567");
            Assert.Contains("[alert] Invalid Date Of Birth", phone.Screen);
            // None of the refused attempts linked Sam to the account.
            Assert.Null(Person(backend, "Sam").GroupOwnerID);
        }

        [Fact]
        public async Task PharmacyIsAddedByStateCityVerificationAndTermsAndRemovedButNotThePrimaryOne()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            var jane = Person(backend, "Jane");

            Manage(phone, "Pharmacies");
            phone.Tap("tap: Add Pharmacy");
            // The pharmacy is found by state, then city, then name.
            phone.Tap("item: Texas");
            phone.Tap("item: Dallas");
            phone.Tap("item: Main St Pharmacy");
            // The signed-in patient's own details verify her at the new pharmacy; the terms must
            // then be accepted before it is linked.
            Verify(phone, "Doe", "03/14/1985", "3000201");
            Assert.Contains("page: LegalDocumentModal \"Terms of Use\"", phone.Screen);
            Assert.Contains("[alert] Success: " + Text("AddMemberOrPharmacy_Pharmacy_Added_Successfully"), phone.Tap("button: Accept"));
            Assert.Contains(MainStDei, jane.Linked);
            phone.Send("answer OK");

            phone.Tap("tap: Remove Pharmacy");
            // The primary pharmacy cannot be selected for removal.
            phone.Send("tap " + (phone.Number("link: Lakeside Pharmacy") - 1));
            Assert.Contains("[alert] Error: " + Text("RemoveMemberOrPharmacy_PrimaryPharmacy"), phone.Screen);
            phone.Send("answer OK");
            phone.Send("tap " + (phone.Number("link: Main St Pharmacy") - 1));
            phone.Tap("tap: Remove Selected Pharmacies");
            Assert.Contains("[alert] Success: " + Text("RemoveMemberOrPharmacy_Pharmacy_Deleted_Successfully_Singular"), phone.Send("answer Yes"));
            Assert.DoesNotContain("Main St Pharmacy", phone.Send("answer OK"));
            // Only Main St is unlinked; the Lakeside link stays.
            Assert.DoesNotContain(MainStDei, jane.Linked);
            Assert.Contains(Guid.Parse(Accounts.LakesideDei), jane.Linked);
        }
    }
}
