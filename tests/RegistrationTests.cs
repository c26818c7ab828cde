/*
 * Two ways of driving the app appear. Phone, the device process, is used with Go and Fill for
 * flows that start from the Main Menu. InProcessPhone loads the device assemblies into the test
 * process so a test can push a page or call app code directly on the UI thread. Both expose the
 * screen as text with numbered elements, and commands such as "tap N", "type N value" and "answer
 * ..." return the next screen. Codes and links the backend sends are read back with
 * backend.State.LastSent, and outcomes are checked on backend.State accounts as well as on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Registration;
using NorveNex.Models.Security.User;
using NorveNex.Server;
using State = NorveNex.Server.State;
using NorveNex.UI.CredentialRecovery;
using NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xunit;
using Looper = Android.OS.Looper;

namespace NorveNex.Tests
{
    /// <summary>
    /// Registration, recovery and their older pages: the wizard from the Main Menu on the device, the pages no
    /// route opens in this process, and the checks of the wizard's content views.
    /// </summary>
    public class RegistrationTests
    {
        /// <summary>
        /// This local wrapper exists because this file does not import StartupTests statically.
        /// </summary>
        static string Text(string key) => StartupTests.Text(key);

        /// <summary>Main Menu button 3 through the wizard's identity pages to the page that shows Jane's username.</summary>
        static void RecoverJane(Phone phone)
        {
            // The recovery wizard asks for name and birth date, then a cell number and email, and
            // shows the username only when they match. Every step uses Go, which waits for the
            // element, because the device may still be busy after a web request.
            phone.Go("tap: " + Text("MainMenu_Button3Text"));
            phone.Go("button: Accept");
            phone.Go("tap: Next");
            // Fill types into the entries and pickers in screen order: first name, last name, then
            // month, day and year.
            phone.Fill("Jane", "Doe", "March", "14", "1985");
            phone.Go("tap: Next");
            phone.Go("tap: Next");
            phone.Fill(Accounts.JaneCell, "jane@example.com");
            phone.Go("tap: Next");
            Assert.Contains("label: " + Accounts.Username, phone.Screen);
        }

        [Fact]
        public async Task RegistrationFromTheMainMenuPicksAPharmacyRefusesATakenUsernameAndReachesHome()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            using var phone = new Phone(backend);

            // The test patient is registered beforehand, so her username is already taken when
            // this new registration tries it later.
            phone.Go("tap: " + Text("MainMenu_Button2Text"));
            phone.Go("button: Accept");
            phone.Go("tap: Next");
            phone.Fill("Sam", "Lee", "July", "4", "2010");
            phone.Go("tap: Next");
            phone.Go("tap: Next");
            phone.Fill("5550104411", "sam.lee@example.com");
            phone.Go("tap: Next");
            Assert.Contains("Lakeside Pharmacy", phone.Screen);
            // Number finds the Main St Pharmacy line, and the element numbered after it is tapped
            // to choose that pharmacy.
            phone.Send("tap " + (phone.Number("Main St Pharmacy") + 1));
            phone.Go("tap: Next");
            Assert.Contains("text messages from Main St Pharmacy", phone.Screen);
            phone.Go("tap: Accept");
            phone.Go("tap: Accept");
            // The code page masks the number except for its last four digits, here those of the
            // number typed above.
            Assert.Contains("(***) ***-4411", phone.Screen);
            // The verification code is the one the backend recorded as last sent to that number.
            phone.Fill(backend.State.LastSent("5550104411"));
            phone.Go("tap: Next");
            phone.Fill(Accounts.Username);
            phone.Go("tap: Next");
            // The taken-username error names the username, and Choose Another goes back to the
            // username entry.
            Assert.Contains($"The username {Accounts.Username} is already taken", phone.Screen);
            phone.Go("tap: Choose Another");
            phone.Fill("samlee10");
            phone.Go("tap: Next");
            // The password rule text comes from the backend's registration config, so the assert
            // follows whatever the server serves.
            Assert.Contains(backend.State.Config.Registration.Str("PasswordRequirementString"), phone.Screen);
            phone.Go("tap: Next");
            phone.Fill("Secret456", "Secret456");
            phone.Go("tap: Next");
            phone.Go("tap: Sign In");
            phone.Go("tap: Turn On Notifications");
            // There are up to five rounds: the OS permission prompt is answered "allow" and any
            // other alert with its first option, until Home shows. The following assert fails if
            // five rounds were not enough.
            for (int i = 0; i < 5 && !phone.Screen.Contains("page: HomePage"); i++)
                phone.Send(phone.Screen.Contains("waiting: [permission]") ? "answer allow" : "answer 1");
            Assert.Contains("page: HomePage", phone.Screen);

            // The account is checked on the server: its primary pharmacy must be the one chosen in
            // the wizard, and the new password must match.
            var sam = backend.State.AccountByName("samlee10");
            Assert.Equal(backend.State.Seed.Pharmacies.Single(p => p.Name == "Main St Pharmacy").DataExchangeIdentifier, sam.PrimaryDei);
            Assert.True(State.CheckPassword(sam, "Secret456"));
        }

        [Fact]
        public async Task WrongNumberDuringRecoveryChecksAgainAndListsTheNumberThePharmacyAdded()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // The patient's Lakeside record gets an extra cell number before recovery, so the
            // code-selection page has a number to show. The record is kept so another number can
            // be added later while the app is on the wrong-number page.
            var lakeside = backend.State.Patient(Guid.Parse(Accounts.JanePatientID)).Records.Single(r => r.DataExchangeIdentifier == Guid.Parse(Accounts.LakesideDei));
            lakeside.Phones.Add(new PhoneSeed { PatientPhoneID = Guid.NewGuid(), PhoneNumber = "5550109999", Type = "Cell" });
            using var phone = new Phone(backend);
            RecoverJane(phone);

            phone.Go("tap: Forgot Password");
            phone.Go("tap: Next");
            Assert.Contains("(555) ***-9999", phone.Screen);
            phone.Go("tap: " + Text("ValidationCodeSelectionPage_Button2Text"));
            Assert.Contains(Text("WrongNumberPage_ContentText"), phone.Screen);
            phone.Go("tap: " + Text("WrongNumberPage_ButtonText"));
            // The first lookup finds no new number, and "answer OK" clears the error.
            Assert.Contains("[alert] Error: " + Text("Errors_LocationPhoneNotFound"), phone.Screen);
            phone.Send("answer OK");

            // A second number is added to the same record. The page's second button then makes the
            // app look again and list it, masked to its last four digits.
            lakeside.Phones.Add(new PhoneSeed { PatientPhoneID = Guid.NewGuid(), PhoneNumber = "5550107777", Type = "Cell" });
            phone.Go("tap: " + Text("WrongNumberPage_Button2Text"));
            Assert.Contains(Text("ValidationCodeSelectionPage_ContentText"), phone.Screen);
            Assert.Contains("(555) ***-7777", phone.Screen);
        }

        [Fact]
        public async Task RecoveryShowsTheUsernameAndResetsThePasswordWithAnEmailedCode()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            using var phone = new Phone(backend);
            RecoverJane(phone);

            phone.Go("tap: Forgot Password");
            phone.Go("tap: Next");
            // The email choice, Send Code, and the code last sent to that address complete the
            // reset. The final assert checks that the server's stored password changed.
            phone.Go("tap: jane@example.com");
            phone.Go("tap: Send Code");
            Assert.Contains("sent to jane@example.com", phone.Screen);
            phone.Fill(backend.State.LastSent("jane@example.com"));
            phone.Go("tap: Next");
            phone.Fill("NewSecret456", "NewSecret456");
            phone.Go("tap: Next");
            Assert.Contains(Text("PasswordResetSuccessPage_ContentText"), phone.Screen);
            Assert.True(State.CheckPassword(backend.State.AccountByName(Accounts.Username), "NewSecret456"));
        }

        [Fact]
        public async Task LoginHelpPagesMailTheUsernameAndAResetLinkAndRefuseABadEmail()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            // ForgotCredentialsSelection is pushed directly, so this test needs the in-process
            // phone. Open runs the push on the UI thread against the current navigation stack.
            var phone = InProcessPhone.Start(backend);

            phone.Open(() => App.Current.MainPage.Navigation.PushAsync(new ForgotCredentialsSelection()));
            phone.Tap("button: My Username");
            // "jane@" has no domain, so the email check refuses it before anything is sent.
            phone.Fill("jane@");
            phone.Tap("button: Send");
            Assert.Contains("[alert] Email invalid: Enter a valid email address to continue", phone.Screen);
            phone.Send("answer OK");
            phone.Fill("jane@example.com");
            phone.Tap("button: Send");
            Assert.Contains("[alert] Account Recovery:", phone.Screen);
            phone.Send("answer 1");
            Assert.Contains("page: MainMenu", phone.Screen);
            // LastSent's second argument picks the kind of message, and the username message must
            // carry the account's username.
            Assert.Equal(Accounts.Username, backend.State.LastSent("jane@example.com", "username"));

            // The page is pushed again for the password path. That path asks for a username, and a
            // reset link must then be recorded for the account's email address.
            phone.Open(() => App.Current.MainPage.Navigation.PushAsync(new ForgotCredentialsSelection()));
            phone.Tap("button: My Password");
            phone.Fill(Accounts.Username);
            phone.Tap("button: Request");
            Assert.Contains("[alert] Account Recovery:", phone.Screen);
            Assert.NotNull(backend.State.LastSent("jane@example.com", "reset-link"));
        }

        [Fact]
        public async Task AfterAHostedSignInTheWizardLinksThePatientRecordToTheAccount()
        {
            await using var backend = await Backend.Start();
            // The account exists only on the server, with no patient linked yet. SetPassword
            // stores the password so that the token request below succeeds.
            var hosted = new Account { Username = "jane.hosted", Email = "jane@example.com", FirstName = "Jane", LastName = "Doe" };
            State.SetPassword(hosted, Accounts.Password);
            backend.State.Accounts.Add(hosted);
            using var http = new HttpClient();
            // A password grant to the backend's token endpoint returns the access and ID tokens.
            // They are read as a dictionary, so each value is taken with ToString.
            var signIn = await http.PostAsync(backend.BaseUrl + "/keycloak/protocol/openid-connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["client_id"] = "patient-app", ["scope"] = "openid", ["username"] = hosted.Username, ["password"] = Accounts.Password,
            }));
            var tokens = await signIn.Content.ReadFromJsonAsync<Dictionary<string, object>>();
            var phone = InProcessPhone.Start(backend);

            // What the hosted sign-in leaves (LoginController.ProcessLoginResult with its result), then the wizard.
            phone.Open(async () =>
            {
                // The session is set from the tokens before ProcessLoginResult runs, and
                // registration starts afterwards. All three run in this order inside one posted
                // UI-thread action.
                UserSession.SetUserSession(new UserSession { Token = tokens["access_token"].ToString(), IdentityToken = tokens["id_token"].ToString() });
                await NorveNex.UI.LoginMain.LoginController.ProcessLoginResult(null, false, false);
                await NorveNex.UI.Registration.RegistrationController.RegistrationControllerInstance.ShowRegistration();
            });
            phone.Tap("button: Accept");
            phone.Tap("tap: Next");
            phone.Fill("Jane", "Doe", "March", "14", "1985");
            phone.Tap("tap: Next");
            phone.Tap("tap: Next");
            phone.Fill(Accounts.JaneCell);
            phone.Tap("tap: Next");
            phone.Tap("tap: Next");
            phone.Tap("tap: Accept");
            phone.Tap("tap: Accept");
            // After the code is entered, the app finishes its work in the background, so WaitFor
            // polls until the ready message shows.
            phone.Fill(backend.State.LastSent(Accounts.JaneCell));
            Assert.Contains("Your account for jane@example.com is ready.", phone.WaitFor("Your account for"));
            // The server must have linked the seeded patient and person to the account that had no
            // link before.
            Assert.Equal(Guid.Parse(Accounts.JanePatientID), hosted.NorveNexPatientID);
            Assert.Equal(Guid.Parse(Accounts.JanePersonID), hosted.PrimaryPersonID);
        }

        [Fact]
        public async Task CreateAccountFormRefusesMissingMismatchedAndTakenInputThenTakesANewUser()
        {
            await using var backend = await Backend.Start();
            await Accounts.RegisterJane(backend);
            var user = new RegistrationUser();
            var phone = InProcessPhone.Start(backend);
            // The page gets a fresh RegistrationUser, which the test reads at the end to see what
            // was accepted.
            phone.Open(() => App.Current.MainPage.Navigation.PushAsync(new NorveNex.UI.Registration.RegistrationCreateAccount(1, 1, user)));
            // Continue presses Enter in the cell phone entry, which submits the form, and returns
            // the resulting screen.
            string Continue() => phone.Send("enter " + phone.Number("Cell Phone Number"));

            // With every field empty, a single alert lists all the missing items.
            Assert.Contains("[alert] Missing Information: You must create a username, create a password, confirm your password, enter your email", Continue());
            phone.Send("answer OK");
            // Fill order is username, password, confirmation, email and cell. The confirmation
            // lacks the "!", so the two passwords differ.
            phone.Fill(Accounts.Username, "Passw0rd!", "Passw0rd", "a@b.com", "2145551212");
            Assert.Contains("[alert] Error: The passwords you entered do not match.", Continue());
            phone.Send("answer OK");
            // The nulls leave the first two fields as they are, so only the confirmation changes.
            // The username is still the taken one.
            phone.Fill(null, null, "Passw0rd!");
            Assert.Contains("[alert] Error: The username you entered has already been choosen.", Continue());
            phone.Send("answer OK");
            phone.Fill("newuser1");
            // With a new username no alert appears, and the user object holds every entered value.
            Assert.DoesNotContain("[alert]", Continue());
            Assert.Equal(("newuser1", "Passw0rd!", "a@b.com", "2145551212"), (user.Username, user.Password, user.EmailAddress, user.SMSPhone));
        }

        [Fact]
        public async Task ContentViewsRefuseAnEmptyNameAFutureBirthDateAndMismatchedPasswordsAndListFailedRulesAsHints()
        {
            await using var backend = await Backend.Start();
            var phone = InProcessPhone.Start(backend);
            // The validation rules and minimum age come from the backend's registration settings.
            var settings = (await RegistrationSettings.GetSettings(CancellationToken.None)).Result;
            phone.Open(() => App.Current.MainPage.Navigation.PushAsync(new BaseWizardPage(new NameDOBEntryContentArea(settings.FirstNameValidationRule,
                settings.LastNameValidationRule, settings.DateOfBirthValidationRule, settings.MinimumUserAge, new Dictionary<string, string>()))));

            // The last name is left empty and the birth year is next year. The empty-field error
            // comes first, with its #FIELD# placeholder replaced by the localized field name.
            phone.Fill("Jane", null, "March", "14", (DateTime.Now.Year + 1).ToString());
            Assert.Contains("[alert] " + Text("Errors_FieldRequired").Replace("#FIELD#", Text("Fields_LastName")), phone.Tap("tap: Next"));
            phone.Send("answer OK");
            phone.Fill(null, "Doe");
            // Once the last name is filled, the future birth date is what the page refuses next.
            Assert.Contains(Text("Errors_BirthdayInFuture").Replace("#FIELD#", Text("Fields_DOB")), phone.Tap("tap: Next"));
            phone.Send("answer OK");

            phone.Open(() => App.Current.MainPage.Navigation.PushAsync(new BaseWizardPage(new PasswordSelection(settings.PasswordValidationRule))));

            // "secret" is six lowercase letters, so it fails the length, uppercase and number
            // rules and passes only the lowercase one. Each hint shows its mark on one line and
            // its rule on the next, which the patterns below match.
            phone.Fill("secret", "secret");
            phone.Tap("tap: Next");
            Assert.Contains(Text("PasswordHintView_Message"), phone.Screen);
            foreach (var hint in new[] { "✗\n.*8 to 64 characters", "✗\n.*An uppercase letter", "✓\n.*A lowercase letter", "✗\n.*A number" })
                Assert.Matches(hint, phone.Screen);
            phone.Tap("tap: " + Text("Client_RetryButton"));

            phone.Fill("Secret123", "Secret124");
            Assert.Contains("[alert] " + Text("PasswordEntryView_DoNotMatchErrorTitle"), phone.Tap("tap: Next"));
            phone.Send("answer OK");
            // After the mismatch alert, both password entries are cleared: exactly two lines end
            // with "entry: " and nothing after it.
            Assert.Equal(2, Regex.Matches(phone.Screen, @"entry: \r?$", RegexOptions.Multiline).Count);
        }
    }

    /// <summary>
    /// These are extension methods for the device Phone, plus shared helpers that InProcessPhone
    /// calls with its own screen and send function.
    /// </summary>
    static class PhoneFields
    {
        /// <summary>Types each value into the next entry or picker on the device's screen, in order (null leaves one as it is).</summary>
        public static string Fill(this Phone phone, params string[] values) => Fill(phone.Screen, phone.Send, values);

        /// <summary>Taps the element with the text once the device shows it.</summary>
        public static string Go(this Phone phone, string text)
        {
            WaitFor(phone.Screen, phone.Send, text);
            return phone.Tap(text);
        }

        /// <summary>Lets the device run on (work between web requests can outlast its quiet period) until the text shows.</summary>
        public static string WaitFor(string screen, Func<string, string> send, string text)
        {
            // There are at most twenty half-second waits, about ten seconds of device time. The
            // last screen is returned whether or not the text appeared, so the caller's tap or
            // assert reports the failure.
            for (int i = 0; i < 20 && !screen.Contains(text); i++)
                screen = send("wait 0.5");
            return screen;
        }

        public static string Fill(string screen, Func<string, string> send, string[] values)
        {
            // Field numbers are read once from the given screen, from lines that start with "N.
            // entry" or "N. picker", and value i goes to field i. A null still takes its slot, so
            // Fill(null, "Doe") types only into the second field. More values than fields throws
            // from the list indexer, and if every value is null the given screen comes back
            // unchanged.
            var fields = Regex.Matches(screen, @"^\s*(\d+)\. (?:entry|picker)\b", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            for (int i = 0; i < values.Length; i++)
                if (values[i] != null)
                    screen = send($"type {fields[i]} {values[i]}");
            return screen;
        }
    }

    /// <summary>
    /// The phone's stand-in in this process, for pages that no route of the app opens: the device program's PhoneDevice with
    /// the Android head, as the device's build left them, on the Main Menu from a cold start; Open runs the test's own start
    /// of a page on the UI thread.
    /// </summary>
    sealed class InProcessPhone
    {
        /// <summary>
        /// The field is dynamic because PhoneDevice is loaded from an assembly at run time, so
        /// Start and Run are bound only when they are called.
        /// </summary>
        readonly dynamic device;

        InProcessPhone(object device) => this.device = device;

        public static InProcessPhone Start(Backend backend)
        {
            // This is set on every start, since each test starts its own backend with its own
            // address.
            Environment.SetEnvironmentVariable("NORVENEX_BASE_URL", backend.BaseUrl);
            if (Environment.GetEnvironmentVariable("NORVENEX_DATA_DIR") == null) // one data folder in this process (the app keeps its realm open)
            {
                // The data folder is created at the first start and reused by later starts in the
                // process. XDG_DATA_HOME is pointed at it as well.
                var dataDir = Directory.CreateTempSubdirectory("norvenex-inproc-").FullName;
                Environment.SetEnvironmentVariable("NORVENEX_DATA_DIR", dataDir);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
            }
            // Stored app data and the user session are wiped, so each start begins signed out with
            // nothing cached.
            RealmManager.RemoveAll(true);
            UserSession.WipeUserSession();
            // Both assemblies are loaded from the folder of the device program that Phone runs.
            var dir = Path.GetDirectoryName(Phone.DevicePath());
            var type = Assembly.LoadFrom(Path.Combine(dir, "NorveNex.Device.dll")).GetType("NorveNex.Phone.PhoneDevice");
            var droid = Assembly.LoadFrom(Path.Combine(dir, "NorveNex.Droid.dll"));
            // The head's services, also when Xamarin.Forms looked for them before the head was loaded in this process.
            var register = typeof(DependencyService).GetMethods().Single(m => m.Name == "Register" && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            foreach (var service in droid.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                register.MakeGenericMethod((Type)service.ConstructorArguments[0].Value).Invoke(null, null);
            // The device is built with the Android assembly, and Start(null) runs it up to its
            // first screen.
            var phone = new InProcessPhone(Activator.CreateInstance(type, droid));
            phone.Screen = phone.device.Start(null);
            return phone;
        }

        public string Screen { get; private set; }

        public string Open(Func<Task> start)
        {
            // The page's start is posted to the Android main looper instead of running here.
            // "look" then lets the device run so the posted work happens, and returns the screen
            // it leads to.
            Looper.MainLooper.Post(async () => await start());
            return Send("look");
        }

        /// <summary>
        /// Every command stores the screen it returns, and Number, Tap and WaitFor read that stored
        /// screen.
        /// </summary>
        public string Send(string command) => Screen = device.Run(command);

        public string WaitFor(string text) => PhoneFields.WaitFor(Screen, Send, text);

        public int Number(string text)
        {
            // Only lines that begin with indentation, a number and a dot count as elements. For "
            // 12. tap: Next" the part before the first dot, 12, is returned. If several lines
            // contain the text, the first one wins; if none does, the test fails and the whole
            // screen goes into the message.
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s+\d+\."));
            Assert.True(line != null, $"no element with '{text}' on:\n{Screen}");
            return int.Parse(line.Trim().Split('.')[0]);
        }

        public string Tap(string text)
        {
            WaitFor(text);
            return Send("tap " + Number(text));
        }

        public string Fill(params string[] values) => PhoneFields.Fill(Screen, Send, values);
    }
}
