/*
 * Each test starts its own backend, signs the patient in, and drives the phone with text commands
 * whose returned screen text is asserted. An alert or sheet stays until it is answered with
 * "answer ...", so every expected alert is answered before the next tap. After a submit, the tests
 * read backend.State directly to confirm what the server stored, such as the single refill record
 * or a prescription's inactive flag. Labels come from Text, which looks up the app's strings by
 * key, so the assertions follow the app's wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// Refills from Home's Refills button: the refill request by pickup, delivery or mail, and the refill list's
    /// edit mode that moves prescriptions between Active and Inactive, against the backend's stand-in.
    /// </summary>
    public class RefillTests
    {
        /// <summary>
        /// Row labels as the refill list shows them, with patient and medication joined by " | ".
        /// With "tap: " in front they select the row, and the in-progress list is checked for the
        /// same text.
        /// </summary>
        const string Lisinopril = "Rx for Jane Doe | Lisinopril 10 mg tablet";
        const string Atorvastatin = "Rx for Jane Doe | Atorvastatin Calcium 20 mg tablet";

        /// <summary>Home → Refills → the explanation's Continue: Jane's refill list at Lakeside.</summary>
        static async Task<Phone> RefillList(Backend backend)
        {
            var phone = await Accounts.SignInJane(backend);
            phone.Tap("button: " + Text("HomePageRefill_ButtonText"));
            phone.Tap("tap: Continue");
            Assert.Contains("page: RefillMedicationListPage", phone.Screen);
            return phone;
        }

        /// <summary>The first day from three days on that is a Sunday (closed) or not (open) at Lakeside.</summary>
        static DateTime Day(bool closed)
        {
            // The search starts three days out and steps a day at a time until the day's closed
            // state equals the flag. A Sunday or one of the three listed month-days counts as
            // closed. For example, if today is a Thursday, the start is a Sunday, so closed: true
            // returns it at once and closed: false moves on to Monday. The loop always ends
            // because both kinds of day recur within a week. The test expects the pharmacy's
            // closed error on the closed result, so this rule has to agree with the backend's
            // hours.
            var day = DateTime.Today.AddDays(3);
            while ((day.DayOfWeek == DayOfWeek.Sunday || new[] { "01-01", "07-04", "12-25" }.Contains(day.ToString("MM-dd"))) != closed)
                day = day.AddDays(1);
            return day;
        }

        [Fact]
        public async Task PickupOnALaterDayRefusesAClosedDaySubmitsAndShowsTheRefillInProgress()
        {
            await using var backend = await Backend.Start();
            using var phone = await RefillList(backend);

            phone.Tap("tap: " + Lisinopril);
            phone.Tap("tap: " + Text("RefillMedicationSelectionPage_ButtonText"));
            phone.Tap("tap: Continue");
            phone.Tap("tap: " + Text("PickUpInfoSubmitRefillPage_PickupButtonText") + "Lakeside Pharmacy");
            Assert.Contains("Please bring a photo ID", phone.Screen);
            phone.Tap("tap: Continue");
            phone.Tap("tap: Pick a later day");
            Assert.Contains("page: LaterPickUpTimePage", phone.Screen);

            phone.Type("entry", Day(closed: true).ToString("yyyy-MM-dd"));
            phone.Tap("tap: " + Text("Next"));
            // The closed error names the pharmacy directly before the message. Answering OK
            // dismisses it so the date entry can be used again.
            Assert.Contains("[alert] Error: Lakeside Pharmacy" + Text("LaterPickUpTime_Closed_ErrorMessage"), phone.Screen);
            phone.Send("answer OK");

            // the first day the picker offers (the server's next open day, or the day after when that is today) is not taken for today
            var lakeside = backend.State.Pharmacy(Guid.Parse(Accounts.LakesideDei));
            // If the server has no next open day, the fallback is today, which the next line turns
            // into tomorrow.
            var nextOpen = Server.State.NextOpen(lakeside)?.Date ?? DateTime.Today;
            var first = nextOpen == DateTime.Today ? nextOpen.AddDays(1) : nextOpen;
            phone.Type("entry", first.ToString("yyyy-MM-dd"));
            phone.Tap("tap: " + Text("Next"));
            // Only the "today" refusal is ruled out here. The server's hours for that same day
            // decide which branch follows, so the test passes either way.
            Assert.DoesNotContain(Text("LaterPickUpTime_Today_ErrorMessage"), phone.Screen);
            if (Server.State.HoursOn(lakeside, first) == null)
            {
                Assert.Contains("[alert] Error: Lakeside Pharmacy" + Text("LaterPickUpTime_Closed_ErrorMessage"), phone.Screen);
                phone.Send("answer OK");
            }
            else
            {
                Assert.Contains("page: LastNotePage", phone.Screen);
                // Send returns the new screen, so going back must land on the date page before the
                // open day is typed.
                Assert.Contains("page: LaterPickUpTimePage", phone.Send("back"));
            }

            var open = Day(closed: false);
            phone.Type("entry", open.ToString("yyyy-MM-dd"));
            phone.Tap("tap: " + Text("Next"));
            Assert.Contains("page: LastNotePage", phone.Screen);
            phone.Tap("tap: Submit");

            Assert.Contains("page: RefillSuccessPage", phone.Screen);
            Assert.Contains("label: Lisinopril 10 mg tablet", phone.Screen);
            // Exactly one refill must exist after the one submit. A missing later-pickup date
            // becomes default(DateTime), so the tuple comparison fails rather than throwing.
            var refill = Assert.Single(backend.State.Refills);
            Assert.Equal((1, 4, open), (refill.Conveyance, refill.PickupOption, refill.PickupLaterDate?.Date ?? default));

            phone.Tap("tap: " + Text("RefillSuccess_CloseButton"));
            phone.Tap("button: View refills");
            Assert.Contains("page: RefillInProgressListPage", phone.Screen);
            Assert.Contains(Lisinopril, phone.Screen);
        }

        [Fact]
        public async Task MailFromTheSecondPharmacyForEveryoneRefusesANotRefillableOneAndShowsTheAddressAndPhone()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // Before sign-in, the patient is linked to a second pharmacy, and another seeded
            // patient is made a group member owned by her and linked only there. The Refills
            // button then opens location selection, which is asserted next.
            var mainSt = backend.State.Seed.Pharmacies.First(p => p.Name == "Main St Pharmacy").DataExchangeIdentifier;
            backend.State.Patient(Guid.Parse(Accounts.JanePatientID)).Linked.Add(mainSt);
            var sam = backend.State.Seed.Patients.First(p => p.FirstName == "Sam");
            (sam.GroupOwnerID, sam.Linked) = (Guid.Parse(Accounts.JanePatientID), new List<Guid> { mainSt });
            using var phone = await Accounts.SignInJane(backend, register: false);

            phone.Tap("button: " + Text("HomePageRefill_ButtonText"));
            Assert.Contains(Text("LocationSelectionPage_Refill_InstructionText"), phone.Screen);
            phone.Tap("tap: Main St Pharmacy");
            phone.Tap("tap: Everyone");
            phone.Tap("tap: Continue");
            // The other patient's prescription is listed under Everyone but is refused with the
            // server's reason. After OK, the signed-in patient's own prescription can still be
            // chosen.
            phone.Tap("tap: Rx for Sam Lee | Ibuprofen");
            Assert.Contains("[alert] " + Text("Unable_to_refill") + ": No refills remain.", phone.Screen);
            phone.Send("answer OK");
            phone.Tap("tap: Rx for Jane Doe | Metformin");
            phone.Tap("tap: " + Text("RefillMedicationSelectionPage_ButtonText"));
            phone.Tap("tap: Continue");

            phone.Tap("tap: " + Text("PickUpInfoSubmitRefillPage_CommentInstruction"));
            phone.Type("editor", "Please ring twice");
            phone.Tap("tap: Done");
            phone.Tap("tap: " + Text("PickUpInfoSubmitRefillPage_MailButtonText") + " | 12 Birch Ave");
            phone.Tap("tap: Continue");
            Assert.Contains("page: DeliveryMailConfirmation", phone.Screen);
            Assert.Contains("label: 12 Birch Ave / Minneapolis, MN 55403", phone.Screen);
            Assert.Contains("label: (555) 010-7788", phone.Screen);
            phone.Tap("tap: Next");

            Assert.Contains("page: RefillSuccessPage", phone.Screen);
            Assert.Contains("label: Metformin HCl 500 mg tablet", phone.Screen);
            var refill = Assert.Single(backend.State.Refills);
            // The stored refill must carry the second pharmacy's identifier and the typed comment
            // unchanged.
            Assert.Equal((3, mainSt, "Please ring twice"), (refill.Conveyance, refill.Dei, refill.Comments));
        }

        [Fact]
        public async Task NothingSelectedIsRefusedAndAMedicationTheSystemStoppedOffersToMessageThePharmacist()
        {
            await using var backend = await Backend.Start();
            using var phone = await RefillList(backend);

            phone.Tap("tap: " + Text("RefillMedicationSelectionPage_ButtonText"));
            Assert.Contains("[alert] " + Text("MedicationRefill_NoneSelected"), phone.Screen);
            phone.Send("answer " + Text("Okay"));

            // Tapping Amoxicillin opens the inactive-medication sheet instead of selecting the
            // row. Its messaging answer leads to the pharmacist chat.
            phone.Tap("tap: Rx for Jane Doe | Amoxicillin");
            Assert.Contains("[sheet] " + Text("InactiveMedication"), phone.Screen);
            phone.Send("answer " + Text("Message_My_Pharmacist"));
            // Messaging may first show an onboarding carousel. Up to five right-arrow taps page
            // through it, and the loop stops as soon as the carousel is gone, including when it
            // never appears.
            for (int i = 0; i < 5 && phone.Screen.Contains("page: OnboardingController"); i++)
                phone.Tap("image: File: sl_arrow_right");
            Assert.Contains("page: MessagingScreen", phone.Screen);
            Assert.Contains(Text("InactiveMedication_NorveNexMessage_1") + "Amoxicillin 500 mg capsule.", phone.Screen);
        }

        [Fact]
        public async Task EditMovesAPrescriptionToInactiveTheServerKeepsItAndItCanNoLongerBeChosen()
        {
            await using var backend = await Backend.Start();
            using var phone = await RefillList(backend);

            phone.Tap("toolbar: " + Text("Edit"));
            Assert.Contains("toolbar: " + Text("Done"), phone.Screen);
            // Number finds the row that carries the Inactive action for Atorvastatin, and the
            // element numbered right after it is the one tapped.
            phone.Send("tap " + (phone.Number("item: " + Text("RefillMedicationSelectionPage_InactiveButtonText") + " | " + Atorvastatin) + 1));
            phone.Tap("toolbar: " + Text("Done"));

            // Without a Singleline option, "." does not cross line breaks. Atorvastatin must
            // therefore be on the line right after the Inactive group header, or after one
            // optional "link: ?" line; any lower position fails.
            Assert.Matches(Regex.Escape("group: " + Text("RefillMedicationSelectionPage_InactiveTitle")) + @"[^\n]*(\n[^\n]*link: \?)?\n.*" + Regex.Escape(Atorvastatin), phone.Screen);
            // Across all seeded patients, the prescription JSON whose secondary name is
            // Atorvastatin must now have PatientInactive set by the server.
            var atorvastatin = backend.State.Seed.Patients.SelectMany(p => p.Prescriptions).First(rx => rx["SecondaryNameLabel"]?.GetValue<string>() == "Atorvastatin");
            Assert.True(atorvastatin["PatientInactive"]?.GetValue<bool>());

            phone.Tap("tap: " + Atorvastatin);
            Assert.Contains("[alert] " + Text("Unable_to_refill") + ": " + Text("RefillMedicationSelectionPage_InactiveMedicationSelected"), phone.Screen);
        }
    }
}
