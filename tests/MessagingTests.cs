/*
 * End-to-end tests that drive a simulated phone app against a backend started locally for each
 * test, which also signs a phone in through Accounts.SignInJane and disposes both when the test
 * ends. A test taps, types and sends text commands to the phone, then checks the phone's screen
 * text and the records the backend keeps in its State. Pharmacist messages are injected with an
 * HTTP POST to the backend's test reply route; some tests then send a bare push so the app notices
 * them, and others simply open the conversation afterwards. Small helpers count text on the
 * screen, find a cached attachment under the phone's data directory, and read log files the app
 * may still hold open.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// Messaging with the pharmacy from the program's start: Jane signs in, opens her conversation from
    /// Home, and the pharmacist's side is the backend's documented reply request.
    /// </summary>
    public class MessagingTests
    {
        /// <summary>
        /// Delegates to StartupTests.Text, so expected alert titles and messages are looked up by
        /// key the same way as in the startup tests.
        /// </summary>
        static string Text(string key) => StartupTests.Text(key);

        /// <summary>The pharmacist's reply into Jane's conversation at Lakeside.</summary>
        static async Task Reply(Backend backend, object extra)
        {
            // A fresh client for each reply; it is disposed when the method returns, after the
            // response body has been read.
            using var http = new HttpClient();
            // The caller's anonymous object becomes a mutable JSON object so the patient and
            // location keys can be added; a PatientID or LocationDEI property in it is overwritten
            // by the next two lines.
            var body = System.Text.Json.JsonSerializer.SerializeToNode(extra).AsObject();
            body["PatientID"] = Accounts.JanePersonID;
            body["LocationDEI"] = Accounts.LakesideDei;
            // The reply is stored in backend.State; the phone shows it only after it fetches
            // again, which the tests trigger with a push or by opening the conversation later.
            var answer = await http.PostAsJsonAsync(backend.BaseUrl + "/messaging/Messaging/Test/PharmacistReply", body);
            // A failed status fails the test with the response body as its message, so a
            // server-side rejection is visible in the test output.
            Assert.True(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync());
        }

        /// <summary>Home's Messages button, the tutorial skipped on its first slide: Jane's conversation.</summary>
        static void OpenConversation(Phone phone)
        {
            // The tutorial may already have been dismissed earlier in the test, so skip is tapped
            // only when the onboarding page is actually on screen.
            phone.Tap("Message");
            if (phone.Screen.Contains("page: OnboardingController"))
                phone.Tap("sl_skipbutton");
            Shows(phone, "page: MessagingScreen");
        }

        /// <summary>The device showed the text (on failure: all it showed).</summary>
        static void Shows(Phone phone, string text) => Assert.True(phone.Screen.Contains(text), $"no '{text}' in:\n{string.Join("\n", phone.Output)}");

        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        /// <summary>The one cached attachment file of that type.</summary>
        static string Cached(Phone phone, string ending) =>
            Directory.GetFiles(phone.DataDir, "*" + ending, SearchOption.AllDirectories).Single(f => f.Contains("Attachments"));

        /// <summary>A file's text while the app may still be writing it.</summary>
        static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while the app still has it open for
            // writing, where a default read-only open would fail with a sharing violation.
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Counts stored messages with exactly this body and a SourceType of 2; the
        /// null-conditional reads make messages lacking either field simply not match, and a send
        /// stored twice would count 2.
        /// </summary>
        static int Sent(Backend backend, string body) =>
            backend.State.Messages.Count(m => m.Json["Body"]?.GetValue<string>() == body && m.Json["SourceType"]?.GetValue<int>() == 2);

        [Fact]
        public async Task PatientChosenOnHomeSendsReadsRepliesSeesTheHoursAndRetriesAFailedMessage()
        {
            await using var backend = await Backend.Start();
            // Giving Sam the signed-in patient's ID as group owner and a link to Lakeside puts a
            // second patient under the account, which is why Messages opens the patient selection
            // page.
            var sam = backend.State.Seed.Patients.Single(p => p.FirstName == "Sam");
            sam.GroupOwnerID = Guid.Parse(Accounts.JanePatientID);
            sam.Linked.Add(Guid.Parse(Accounts.LakesideDei));
            using var phone = await Accounts.SignInJane(backend);

            phone.Tap("Message");
            Shows(phone, "page: MessagingPatientSelectionPage");
            Shows(phone, "Sam Lee");
            phone.Tap("Jane Doe");
            // Skipped without checking: this is the first time messaging opens on a freshly
            // signed-in phone, so the tutorial is expected.
            phone.Tap("sl_skipbutton");
            Shows(phone, "label: Lakeside Pharmacy");
            Shows(phone, "label: Jane Doe");

            // Sending with an empty editor must not store anything on the backend.
            phone.Tap("ic_send_arrow");
            Assert.Empty(backend.State.Messages);

            phone.Type("editor", "Can I pick up today?");
            phone.Tap("ic_send_arrow");
            Assert.Equal(1, Sent(backend, "Can I pick up today?"));
            Shows(phone, "label: Can I pick up today?");
            // No "Sending..." left means the bubble finished sending before the checks run.
            Assert.DoesNotContain("Sending...", phone.Screen);

            await Reply(backend, new { Body = "Yes, after 2 PM." });
            phone.Send("push");
            Shows(phone, "label: Yes, after 2 PM.");
            Assert.Equal(1, Count(phone.Screen, "label: Can I pick up today?")); // stored under the server's id: no second copy
            // The StatusType is read from the backend's stored reply after the phone has shown it,
            // not from the screen.
            Assert.Equal(4, backend.State.Messages.Single(m => m.Json["Body"]?.GetValue<string>() == "Yes, after 2 PM.").Json["StatusType"]?.GetValue<int>());

            phone.Send("tap " + (phone.Number("label: Lakeside Pharmacy") + 4)); // the open-status bar under the header
            Shows(phone, "[alert] " + Text("MessagingScreen_Store_Hours") + ": Mon - Fri: 8:00 AM - 8:00 PM");
            phone.Send("answer 1");

            var jane = backend.State.Seed.Patients.Single(p => p.FirstName == "Jane");
            jane.Linked.Remove(Guid.Parse(Accounts.LakesideDei)); // the server now refuses her messages: the bubble fails
            phone.Type("editor", "hello");
            phone.Tap("ic_send_arrow");
            Shows(phone, "[alert] " + Text("Errors_SendingMessageTitle"));
            phone.Send("answer 1");
            // While the link is missing the server stores nothing with this body.
            Assert.Equal(0, Sent(backend, "hello"));
            // The link is restored before the retry so the server accepts the resent message.
            jane.Linked.Add(Guid.Parse(Accounts.LakesideDei));
            phone.Tap("tap: hello"); // tapping the failed bubble sends it again
            Assert.Equal(1, Sent(backend, "hello"));
            // The retried message takes the failed bubble's place instead of adding a second one.
            Assert.Equal(1, Count(phone.Screen, "label: hello"));
        }

        [Fact]
        public async Task LoadMoreBringsOlderMessages()
        {
            await using var backend = await Backend.Start();
            // With only the 3 most recent loaded, Note 3 to Note 5 show first, and Note 1 and Note
            // 2 appear only after Load More.
            backend.State.Config.XMostRecentMessages = 3;
            using var phone = await Accounts.SignInJane(backend);
            // All five replies are stored before the conversation opens, so no push is needed:
            // opening fetches them.
            for (int i = 1; i <= 5; i++)
                await Reply(backend, new { Body = $"Note {i}" });
            OpenConversation(phone);

            Shows(phone, "Note 5");
            Assert.DoesNotContain("Note 2", phone.Screen);
            phone.Tap("button: Load More Messages");
            Shows(phone, "Note 1");
            Shows(phone, "Note 2");
        }

        [Fact]
        public async Task PickedPhotoIsSentAndAFileThatIsNoImageIsRefused()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            OpenConversation(phone);
            // A text file and a real PNG, the seeded pharmacy image, are written into the phone's
            // data directory so the gallery answer can point at them.
            var notes = Path.Combine(phone.DataDir, "notes.txt");
            File.WriteAllText(notes, "not a picture");
            var card = Path.Combine(phone.DataDir, "card.png");
            File.WriteAllBytes(card, Convert.FromBase64String(backend.State.Seed.Pharmacies[0].Image.Png));

            phone.Tap("ic_camera");
            // The first pick also answers two permission prompts; later picks send only the
            // gallery choice.
            phone.Send("answer " + Text("MessagingScreen_PhotoGalleryButton"), "answer allow", "answer allow");
            // The gallery is an Android GET_CONTENT activity, which the next "answer ok" command
            // completes with the given path.
            Shows(phone, "[activity] android.intent.action.GET_CONTENT");
            phone.Send("answer ok " + notes);
            // Content that is not an image is refused and nothing is sent; the Single() below
            // relies on that.
            Shows(phone, "[alert] " + Text("Error") + ": " + Text("ImageMessageError_Corrupted"));
            phone.Send("answer 1");

            phone.Tap("ic_camera");
            phone.Send("answer " + Text("MessagingScreen_PhotoGalleryButton"));
            phone.Send("answer ok " + card);
            Shows(phone, "image: Xamarin.Forms.StreamImageSource");
            var sent = backend.State.Messages.Single();
            Assert.Equal(42, sent.Json["Attachments"][0]["AttachmentType"].GetValue<int>()); // Png

            // An 8x8 grey JPEG that starts with its quantization table (FF D8 FF DB), with no JFIF or Exif header.
            var jpeg = "/9j/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAAIAAgBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z";
            // This JPEG must still be accepted and its bytes must reach the backend unchanged.
            var photo = Path.Combine(phone.DataDir, "photo.jpg");
            File.WriteAllBytes(photo, Convert.FromBase64String(jpeg));
            phone.Tap("ic_camera");
            phone.Send("answer " + Text("MessagingScreen_PhotoGalleryButton"));
            phone.Send("answer ok " + photo);
            Assert.DoesNotContain(Text("ImageMessageError_Corrupted"), phone.Screen);
            // Two image bubbles: the PNG sent earlier and this JPEG.
            Assert.Equal(2, Count(phone.Screen, "image: Xamarin.Forms.StreamImageSource"));
            var jpegSent = backend.State.Messages.Last();
            // The attachment ID in the sent message leads to the backend's stored attachment,
            // whose base64 must equal the original string exactly.
            Assert.Equal(jpeg, backend.State.Attachments[Guid.Parse(jpegSent.Json["Attachments"][0]["AttachmentID"].GetValue<string>())]["AttachmentBytes"].GetValue<string>());
            phone.Send("tap " + (phone.Number("ic_camera") - 2)); // the JPEG's bubble, above its time and the camera button
            Shows(phone, "page: MessageAttachmentViewer");
            Shows(phone, "image: Xamarin.Forms.StreamImageSource");
            // The viewer must render the JPEG as an image, not the unsupported-file message.
            Assert.DoesNotContain(Text("FileNotSupported"), phone.Screen);
        }

        [Fact]
        public async Task PharmacistsPdfOpensAndIsPrintedAndSharedDecrypted()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            // A minimal PDF in ASCII, so its character Length equals its byte count, which the
            // print check below compares.
            var pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";
            await Reply(backend, new { AttachmentFileName = "label.pdf", AttachmentType = 20, AttachmentBase64 = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(pdf)) });
            phone.Send("push");
            OpenConversation(phone);

            // A cached copy that can't be decrypted is fetched again, and Print gets the view that then shows it.
            var cached = Cached(phone, ".Pdf");
            // The overwritten file keeps its name, so the app still finds it in its cache and has
            // to cope with the unusable content.
            File.WriteAllText(cached, "This file was not written by the app's cipher.");
            phone.Tap("tap: label.pdf");
            Shows(phone, "page: MessageAttachmentViewer");
            Assert.DoesNotContain("[crash]", phone.Screen);
            phone.Tap("toolbar: Print");
            Shows(phone, $"[print] ");
            // The printed size equals the original document's length, so Print got the re-fetched
            // content, not the overwritten cache.
            Shows(phone, $": {pdf.Length} bytes");
            phone.Tap("toolbar: Share via");
            // The shared file's path is the token after the SEND intent; its text must be the PDF
            // itself, not what the app keeps in its cache.
            var shared = Regex.Match(phone.Screen, @"\[activity\] android.intent.action.SEND (\S+)").Groups[1].Value;
            Assert.Equal(pdf, File.ReadAllText(shared));

            // Gone from the server too: one fetch that brings nothing, not a fetch again and again.
            int Fetches() => Directory.GetFiles(phone.DataDir, "NorveNex*.log", SearchOption.AllDirectories).Sum(f => Count(ReadShared(f), "/GetAttachments"));
            phone.Send("back");
            // With the server's attachment and the local copy both gone, opening the attachment
            // can only fetch, and gets nothing back.
            backend.State.Attachments.Clear();
            File.Delete(cached);
            var before = Fetches();
            phone.Tap("tap: label.pdf");
            // The wait gives repeated fetches time to appear in the logs; exactly one more than
            // before is allowed.
            phone.Send("wait 3");
            Assert.Equal(before + 1, Fetches());
        }

        [Fact]
        public async Task PharmacistsPhotoWithTextShowsBothOnceAndOpensFromABrokenCache()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            // Body text and attachment arrive in one reply, the attachment being the seeded PNG's
            // base64.
            await Reply(backend, new { Body = "Your new label", AttachmentFileName = "label.png", AttachmentType = 42, AttachmentBase64 = backend.State.Seed.Pharmacies[0].Image.Png });
            phone.Send("push");
            OpenConversation(phone);

            // Exactly one text label: the body must not show twice alongside the image.
            Assert.Equal(1, Count(phone.Screen, "label: Your new label"));
            // The image's number is taken before the cache is spoiled, since the tap below uses
            // it.
            var photo = phone.Number("image: Xamarin.Forms.StreamImageSource");
            File.WriteAllText(Cached(phone, ".Png"), "This file was not written by the app's cipher.");
            phone.Send("tap " + photo);
            Shows(phone, "page: MessageAttachmentViewer");
            Assert.DoesNotContain("[crash]", phone.Screen);
            Shows(phone, "image: Xamarin.Forms.StreamImageSource");
        }

        [Fact]
        public async Task MarkdownLinkShowsItsTextAndOpensInTheViewer()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            await Reply(backend, new { Body = "See [Refill info](https://example.com/r) today." });
            OpenConversation(phone);

            // The raw markdown must not reach the screen; only the link text is shown.
            Assert.DoesNotContain("](https", phone.Screen);
            phone.Tap("link: Refill info");
            Shows(phone, "page: NorveNexWebViewer");
            Shows(phone, "web: https://example.com/r");
        }

        [Fact]
        public async Task LorririaPushOpensTheWebMessagingPageSignedInAsJane()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);

            // Unlike the bare push used elsewhere, this push carries AppFeature=Messaging, a title
            // and a body, and is shown as an alert with Open and Dismiss.
            phone.Send("push AppFeature=Messaging title=Lakeside body=\"You have a new message\"");
            Shows(phone, "[alert] Lakeside: You have a new message [Open] [Dismiss]");
            phone.Send("answer Open");
            Shows(phone, "page: LorririaWebViewPage");
            var url = Regex.Match(phone.Screen, @"web: (\S+)").Groups[1].Value;
            // The web page's URL must be on the backend and carry an access token.
            Assert.StartsWith(backend.BaseUrl + "/lorriria?viewMode=Patient&access_token=", url);
            // Fetched with a plain client outside the phone, so only the token in the URL can sign
            // the request in.
            using var http = new HttpClient();
            Assert.Contains("Signed in as Jane Doe", await http.GetStringAsync(url));
        }

        [Fact]
        public async Task PushElsewherePromptsOpensTheConversationAndSetsTheBadge()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            // Leaving Home for Reminders means the push arrives while the app is not on the
            // conversation.
            phone.Tap("button: Reminders");

            await Reply(backend, new { Body = "Your refill is ready." });
            phone.Send("push");
            Shows(phone, "[alert] New Message for Jane");
            // Going to the background lets the unread count appear as the app badge.
            phone.Send("sleep");
            Shows(phone, "(badge 1)");
            // After resuming, Open on the prompt leads to the conversation, through the tutorial
            // because messaging was never opened before.
            phone.Send("resume", "answer Open");
            phone.Tap("sl_skipbutton");
            Shows(phone, "page: MessagingScreen");
            Shows(phone, "label: Your refill is ready.");
        }

        [Fact]
        public async Task TutorialClosedOnItsFirstSlideIsNotShownAgain()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);

            phone.Tap("Message");
            Shows(phone, "page: OnboardingController");
            Shows(phone, "Message your pharmacy");
            phone.Tap("sl_skipbutton");
            Shows(phone, "page: MessagingScreen");

            // Back to Home and into Messages again: the skip on the first slide was remembered.
            phone.Tap("ic_back_arrow_white");
            phone.Tap("Message");
            Shows(phone, "page: MessagingScreen");
            Assert.DoesNotContain("OnboardingController", phone.Screen);
        }
    }
}
