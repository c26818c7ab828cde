/*
 * Drives the app from launch through the Phone driver against a backend started per test, and
 * checks both the screens and the backend's recorded state: audit events, devices, sessions,
 * accounts and sent codes. Helpers sign in from a cold start, clear the notification onboarding,
 * read the app's log files and count or wait for entries in them, and walk the previous app's
 * account to its SMS code page. Tests that need a second launch keep the phone's data directory
 * and hand it to a new Phone, so the stored session, messages or legacy token carry over. Tests
 * that change the backend's Config do so before the phone makes the call that should see the
 * change.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Resources;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models;
using NorveNex.Server;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// The program's start as Android starts it, through the phone's stand-in: cold start and resume, sign-in and its
    /// refusals, account validation, the previous app's accounts, the wait screen, token renewal and sign-out.
    /// </summary>
    public class StartupTests
    {
        /// <summary>
        /// Looks a key up in the app's own resource file, so assertions follow the app's texts;
        /// SettingsTests uses it too through a static import. A new ResourceManager is built on
        /// each call.
        /// </summary>
        public static string Text(string key) => new ResourceManager("NorveNex.AppResources", typeof(NorveNex.App).Assembly).GetString(key);

        /// <summary>A phone from a cold start that has sent the username and password from the Login page.</summary>
        static Phone SignIn(Backend backend, string username, string password, string dataDir = null)
        {
            // Passing an earlier phone's dataDir starts this phone from that phone's stored state.
            var phone = new Phone(backend, dataDir);
            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            phone.Type("entry \"Username\"", username);
            phone.Type("entry \"Password\"", password);
            phone.Tap("tap: Login");
            return phone;
        }

        /// <summary>Turns on notifications on the onboarding page the first sign-in shows.</summary>
        static void TurnOnNotifications(Phone phone)
        {
            phone.Tap("tap: Turn On Notifications");
            // Keeps answering while the phone waits: a permission prompt gets allow, any other
            // waiting dialog gets answer 1; the loop ends once no waiting line shows.
            while (phone.Screen.Contains("waiting: "))
                phone.Send(phone.Screen.Contains("waiting: [permission]") ? "answer allow" : "answer 1");
        }

        /// <summary>What the app wrote to its log so far.</summary>
        static string Log(Phone phone) => string.Concat(Directory.GetFiles(Path.Combine(phone.DataDir, "NorveNex")).Select(file =>
        {
            // FileShare.ReadWrite lets each file be read while the app still holds it open for
            // writing; the files are joined in the order GetFiles returns them.
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }));

        /// <summary>
        /// Counts non-overlapping occurrences from how much shorter the text gets once they are all
        /// removed: for text "abab" and part "ab", (4 - 0) / 2 = 2. An empty part throws, from
        /// Replace.
        /// </summary>
        static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        /// <summary>Waits a little for what the app logs from a background task.</summary>
        static void AssertLogs(Phone phone, string pattern)
        {
            // Polls up to 50 times at 100 ms, about five seconds, re-reading every log file on
            // each pass; the final Assert.Matches then fails with the whole log if the pattern
            // never appeared.
            for (int i = 0; i < 50 && !System.Text.RegularExpressions.Regex.IsMatch(Log(phone), pattern); i++)
                Thread.Sleep(100);
            Assert.Matches(pattern, Log(phone));
        }

        /// <summary>The previous app's account of Maria Garcia (seed.json): signed in with its old password, through the upgrade notice, the terms and the confirmed cell and e-mail, to the SMS code.</summary>
        static Phone LegacySignInToTheCodePage(Backend backend)
        {
            var phone = SignIn(backend, "mgarcia", "Garden2015");
            Assert.Contains(Text("SecurityUpgradeNoticeExplanationPage_ContentText"), phone.Screen);
            phone.Tap("tap: Continue");
            phone.Tap("button: Accept");
            phone.Tap("tap: Next");
            Assert.Contains("entry: 5550109944", phone.Screen);
            Assert.Contains("entry: maria.garcia@example.com", phone.Screen);
            phone.Tap("tap: Next");
            phone.Tap("tap: Next");
            Assert.Contains("text messages from Main St Pharmacy about", phone.Screen);
            phone.Tap("tap: Accept");
            phone.Tap("tap: Accept");
            // The code page masks all but the last four digits of the confirmed cell number.
            Assert.Contains("Enter the code we sent to (***) ***-9944.", phone.Screen);
            return phone;
        }

        [Fact]
        public async Task ColdStartShowsTheMainMenuAndSignInRefusesWhatItMust()
        {
            // This test disposes the backend itself midway, so it is not declared with await
            // using.
            var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            using var phone = new Phone(backend);

            Assert.Contains("page: MainMenu", phone.Screen);
            foreach (var key in new[] { "MainMenu_ButtonText", "MainMenu_Button2Text", "MainMenu_Button3Text" })
                Assert.Contains("tap: " + Text(key), phone.Screen);

            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            Assert.Contains("page: Login", phone.Screen);
            // Opening Login from the main menu records the existing-user onboarding event on the
            // backend.
            Assert.Contains(backend.State.AuditEvents, e => e.Int("logEvent") == (int)OnboardingEvent.ExistingUser);
            phone.Tap("tap: Login");
            Assert.Contains("[alert] " + Text("Login_UsernameRequired"), phone.Screen);
            phone.Send("answer 1");
            phone.Type("entry \"Username\"", Accounts.Username);
            phone.Tap("tap: Login");
            Assert.Contains("[alert] " + Text("Login_PasswordRequired"), phone.Screen);
            phone.Send("answer 1");
            // Both empty-field refusals happen on the phone alone: the log holds no call to the
            // login route.
            Assert.DoesNotContain("Account/Login", Log(phone));

            phone.Type("entry \"Password\"", "Wrong123");
            phone.Tap("tap: Login");
            Assert.Contains("[alert] " + Text("AdvancedResponse_DefaultErrorTitle") + ": Incorrect username or password.", phone.Screen);
            phone.Send("answer 1");

            // during maintenance a refused sign-in shows the service's status instead
            backend.State.Config.ServiceStatus = new JsonObject { ["Status"] = 3, ["StatusMessage"] = "Down for maintenance until 6 PM." };
            // The same wrong password is sent again; only the service status changed, and its
            // message now takes the place of the credential error.
            phone.Tap("tap: Login");
            Assert.Contains(": Down for maintenance until 6 PM.", phone.Screen);
            phone.Send("answer 1");

            // with the server gone the call's failure is reported, the log attached
            await backend.DisposeAsync();
            phone.Tap("tap: Login");
            Assert.Contains("[alert] ", phone.Screen);
            Assert.Contains("page: Login", phone.Screen);
            // The failure is logged from a background task, so AssertLogs waits for it; the
            // pattern asks for the HttpRequestException and a .log file attached as text/plain.
            AssertLogs(phone, @"App Center: error HttpRequestException: .*NorveNex\S*\.log \(text/plain");
        }

        [Fact]
        public async Task RestartAndResumeOfASignedInApp()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            string device;
            // The first launch signs in and must register exactly one device, as Single checks;
            // its data directory is kept for the launches that follow.
            using (var phone = await Accounts.SignInJane(backend))
            {
                dataDir = phone.DataDir;
                Assert.Contains(backend.State.AuditEvents, e => e.Int("logEvent") == (int)OnboardingEvent.LoginSuccess && e.Str("globalUserId") != null);
                device = backend.State.Devices.Keys.Single();
            }
            // Read before the second launch: the install version must survive it and StatusOn must
            // change.
            string installed = backend.State.Devices[device].Str("FirstInstalledVersion");
            Assert.False(string.IsNullOrEmpty(installed));
            string before = backend.State.Devices[device].Str("StatusOn");

            // signed in, a cold start opens Home and refreshes in the background
            using (var phone = new Phone(backend, dataDir))
            {
                Assert.Contains("page: HomePage", phone.Screen);
                Assert.DoesNotContain("page: Login", phone.Screen);
                Assert.NotEqual(before, backend.State.Devices[device].Str("StatusOn"));
                Assert.Equal(installed, backend.State.Devices[device].Str("FirstInstalledVersion"));
                Assert.False(backend.State.Devices[device].Obj("Status").Bool("IsLoggingOut"));
                // Baseline count of settings calls in the log, so the resume can be shown to add
                // at least one.
                int settings = Count(Log(phone), "Service call GET " + backend.BaseUrl + "/services/Mobile/Settings");

                // back within 60 s, no lock: only the refresh runs
                phone.Send("sleep", "resume");
                Assert.Contains("page: HomePage", phone.Screen);
                Assert.True(Count(Log(phone), "Service call GET " + backend.BaseUrl + "/services/Mobile/Settings") > settings);

                // a message the server refuses stays on the phone as failed
                phone.Tap("button: Messages");
                phone.Tap("sl_skipbutton");
                // Clearing the patient's links in the backend's seed is what makes the send that
                // follows fail.
                backend.State.Seed.Patients.Single(p => p.FirstName == "Jane").Linked.Clear();
                phone.Type("editor", "Is my refill ready?");
                phone.Tap("ic_send_arrow");
                Assert.Contains("[alert] " + Text("Errors_SendingMessageTitle"), phone.Screen);
                phone.Send("answer 1");
                // The failed message stays listed on the phone.
                Assert.Contains("Is my refill ready?", phone.Screen);
            }

            // the next start drops it, before any call (this server does not know the phone's session)
            await using var other = await Backend.Start();
            // Reusing dataDir keeps the failed message stored on the phone, so its absence on the
            // Messages page shows the start removed it.
            using (var phone = new Phone(other, dataDir))
            {
                phone.Tap("button: Messages");
                Assert.Contains("page: MessagingScreen", phone.Screen);
                Assert.DoesNotContain("Is my refill ready?", phone.Screen);
            }
        }

        [Fact]
        public async Task NewerTermsOfUseAreAskedForAfterTheNotificationOnboarding()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // Added before sign-in so the sign-in session sees a document that requires
            // acceptance; after Accept the account records its ID.
            backend.State.Seed.LegalDocuments.Add(new LegalDoc { Type = 1, ID = 4, UserAcceptanceRequired = true, Content = "<p>Terms of Use, 2027</p>" });
            using var phone = SignIn(backend, Accounts.Username, Accounts.Password);

            Assert.Contains("page: NotificationPermissions", phone.Screen);
            TurnOnNotifications(phone);
            Assert.Contains("page: LegalDocumentModal \"Terms of Use\"", phone.Screen);
            phone.Tap("button: Accept");
            Assert.Contains("page: HomePage", phone.Screen);
            Assert.Equal(4, backend.State.AccountByName(Accounts.Username).AcceptedTermsID);
        }

        [Fact]
        public async Task UnvalidatedAccountEntersTheEmailedCodeAndSignsIn()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // Changes the e-mail straight through the API with the bearer token from a direct
            // login, which leaves the account needing validation and sends a token to the new
            // address that the test then reads from the backend.
            using (var http = new HttpClient { BaseAddress = new Uri(backend.BaseUrl + "/services/") })
            {
                var login = await (await http.PostAsJsonAsync("Account/Login", new { Accounts.Username, Accounts.Password })).Content.ReadFromJsonAsync<JsonObject>();
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + login.Str("Token"));
                (await http.PostAsJsonAsync("Account/UpdateUser", new { Accounts.Password, EmailAddress = "jane.doe@example.com" })).EnsureSuccessStatusCode();
            }
            string code = backend.State.LastSent("jane.doe@example.com", "validation-token");
            using var phone = SignIn(backend, Accounts.Username, Accounts.Password);

            Assert.Contains("page: ValidateAccount", phone.Screen);
            // The username is typed with extra spaces, and a blank token is refused as Invalid
            // Code.
            phone.Type("entry \"Enter Your Username\"", " jane doe85 ");
            phone.Type("entry \"Email Validation Token\"", " ");
            phone.Tap("button: Validate");
            Assert.Contains("[alert] Invalid Code", phone.Screen);
            phone.Send("answer 1");
            // The code split after its third character is accepted: for a code 123456 the field
            // receives "123 456".
            phone.Type("entry \"Email Validation Token\"", code.Substring(0, 3) + " " + code.Substring(3));
            phone.Tap("button: Validate");
            Assert.Contains("page: NotificationPermissions", phone.Screen);
            Assert.True(backend.State.AccountByName(Accounts.Username).EmailValidated);
        }

        [Fact]
        public async Task TheLegacyTokenOnTheDeviceSignsInOnTheFirstMainMenu()
        {
            await using var backend = await Backend.Start();
            // Maria's account was upgraded (from another device) through the registration routes
            using (var http = new HttpClient { BaseAddress = new Uri(backend.BaseUrl + "/services/") })
            {
                // Sends a code to the cell, validates it and creates the user flagged as a legacy
                // account; each step throws if the backend refuses it.
                var person = new { PersonID = "b7d2e4a1-6c3f-4e8b-a951-2f0c8d7e3b64", DataExchangeIdentifier = "9531985d-5d9d-49f8-9818-e811892f902b" };
                (await http.PostAsJsonAsync("Account/ValidationCode/Send/v2", person)).EnsureSuccessStatusCode();
                var code = backend.State.LastSent("5550109944");
                (await http.PostAsJsonAsync("Account/RegistrationCode/validate", new { person.PersonID, person.DataExchangeIdentifier, RegistrationCode = code })).EnsureSuccessStatusCode();
                (await http.PostAsJsonAsync("users", new
                {
                    person.PersonID, person.DataExchangeIdentifier, RegistrationCode = code, Username = "mgarcia", Password = "Garden2024",
                    SMSPhone = "5550109944", TermsOfUseID = 3, SmsTermsID = 4, IsNorveNexLegacyAccount = true, LegacyUsername = "mgarcia",
                })).EnsureSuccessStatusCode();
            }
            // A fresh data directory holding only the previous app's token file; the first launch
            // signs in with it and removes the file.
            var dataDir = Directory.CreateTempSubdirectory("norvenex-").FullName;
            var token = Path.Combine(dataDir, "LegacySecurityToken.json");
            File.WriteAllText(token, "{\"SecurityToken\": \"legacy-7f3a9c2e5b1d4e8a\"}");
            using var phone = new Phone(backend, dataDir);

            Assert.Contains("page: NotificationPermissions", phone.Screen);
            Assert.False(File.Exists(token));
        }

        [Fact]
        public async Task LegacyAccountIsUpgradedOnResult136AfterTheWaitForTooManyWrongCodes()
        {
            await using var backend = await Backend.Start();
            // One allowed attempt and a one-second wait make the lockout and its countdown happen
            // quickly.
            backend.State.Config.MaxCodeAttempts = 1;
            backend.State.Config.WaitTimeSeconds = 1;
            using var phone = LegacySignInToTheCodePage(backend);

            // a wrong code, one attempt allowed: the wait screen, whose retry waits for the countdown
            phone.Type("entry: ", "000000");
            Assert.Contains("That code was entered wrong too many times.", phone.Screen);
            phone.Tap("tap: Try Again");
            // Retrying before the countdown ends raises the wait alert; wait 1 matches the
            // one-second WaitTimeSeconds set above.
            Assert.Contains("[alert] " + Text("InformationMismatchTimeoutPage_WaitTitle"), phone.Screen);
            phone.Send("answer 1", "wait 1");
            phone.Tap("tap: Try Again");
            phone.Tap("tap: Send a New Code");

            // the old password meets the rules and the contact details were confirmed: the account is made after the code
            phone.Type("entry: ", backend.State.LastSent("5550109944"));
            // The resource text's #USERNAME# placeholder is filled with the account name.
            Assert.Contains(Text("AccounCreatedMessagePage_ContentText").Replace("#USERNAME#", "mgarcia"), phone.Screen);
            phone.Tap("tap: ");
            Assert.Contains("page: NotificationPermissions", phone.Screen);
            Assert.Equal("maria.garcia@example.com", backend.State.AccountByName("mgarcia").Email);
            // The new account takes the e-mail confirmed from the legacy details, and the legacy
            // record is marked upgraded.
            Assert.True(backend.State.Seed.LegacyAccounts.Single().Upgraded);
        }

        [Fact]
        public async Task SignOutFromSettingsWipesTheAccountAndShowsTheMainMenu()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            using (var phone = await Accounts.SignInJane(backend))
            {
                dataDir = phone.DataDir;
                phone.Tap("button: Settings");
                phone.Tap("tap: Logout");
                // No Thanks cancels the sign-out and leaves the phone on Settings.
                phone.Tap("tap: No Thanks");
                Assert.Contains("page: SettingsPage", phone.Screen);
                phone.Tap("tap: Logout");
                phone.Tap("tap: Yes");
                Assert.Contains("page: MainMenu", phone.Screen);
            }
            // After sign-out the single device record is marked as logging out and holds no
            // account.
            var device = backend.State.Devices.Values.Single();
            Assert.True(device.Obj("Status").Bool("IsLoggingOut"));
            Assert.Null(device.Str("AccountID"));

            // A new launch with the same data directory opens the main menu, so no session was
            // left on the phone.
            using var restarted = new Phone(backend, dataDir);
            Assert.Contains("page: MainMenu", restarted.Screen);
        }

        [Fact]
        public async Task ExpiringSessionTokenIsRenewedBeforeTheCall()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            var state = backend.State;
            // A zero lifetime makes every token expire as it is issued, until the task below
            // raises it to 720 minutes.
            state.Config.TokenLifetimeMinutes = 0;
            string issued = null;
            // Sessions made before sign-in, by registering, are skipped, so the first one after
            // them is the sign-in's.
            int registered = state.Sessions.Count;
            // the sign-in's token is issued expired; the tokens renewed after it are not
            var renewable = Task.Run(() =>
            {
                while (issued == null)
                {
                    try
                    {
                        issued = state.Sessions.Values.Skip(registered).FirstOrDefault()?.RefreshToken;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    Thread.Sleep(1);
                }
                Thread.Sleep(50);
                state.Config.TokenLifetimeMinutes = 720;
            });
            using var phone = SignIn(backend, Accounts.Username, Accounts.Password);
            await renewable;

            Assert.Contains("page: NotificationPermissions", phone.Screen);
            Assert.DoesNotContain(Text("ForceLogoutTitle"), phone.Screen);
            // The last session's refresh token differs from the first one issued, which shows a
            // renewal took place.
            Assert.NotEqual(issued, state.Sessions.Values.Last().RefreshToken);
        }

        [Fact]
        public async Task RefusedRenewalSignsOut()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // Both lifetimes at zero make the access token and its refresh token expire at once,
            // so the renewal the app tries is refused.
            backend.State.Config.TokenLifetimeMinutes = 0;
            backend.State.Config.RefreshTokenLifetimeDays = 0;
            using var phone = SignIn(backend, Accounts.Username, Accounts.Password);

            Assert.Contains("[alert] " + Text("ForceLogoutTitle") + ": " + Text("ForceLogoutMessage"), phone.Screen);
            // Two answers are needed before the main menu shows.
            phone.Send("answer 1", "answer 1");
            Assert.Contains("page: MainMenu", phone.Screen);

            // signed in again, the new session's tokens are used
            backend.State.Config.TokenLifetimeMinutes = 720;
            backend.State.Config.RefreshTokenLifetimeDays = 30;
            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            phone.Type("entry \"Username\"", Accounts.Username);
            phone.Type("entry \"Password\"", Accounts.Password);
            phone.Tap("tap: Login");
            Assert.Contains("page: NotificationPermissions", phone.Screen);
        }
    }
}
