/*
 * Drives the app's lock settings on the device. It covers choosing a fingerprint, a PIN or no lock
 * in Security Options, and creating a PIN on the keypad. It also covers unlocking a signed-in cold
 * start, made by a new device on the same data folder. OpenSecurityOptions needs Home with its
 * toolbar menu, CreatePin goes through it and returns to Home, and Press reads the keypad from the
 * current screen on each call. The cold-start tests also check that logging out from the lock
 * removes the account from the backend's device records.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static NorveNex.Tests.StartupTests;

namespace NorveNex.Tests
{
    /// <summary>
    /// The app's lock: Security Options from Home's menu or after sign-in, the PIN keypad, and the lock a
    /// signed-in cold start shows (a new phone on the same data folder).
    /// </summary>
    public class LockTests
    {
        static void OpenSecurityOptions(Phone phone)
        {
            phone.Tap("toolbar: Menu");
            phone.Tap("button: " + Text("HomePage_SecurityOptions_MenuButton"));
            Assert.Contains("page: SecurityOptions", phone.Screen);
        }

        /// <summary>Presses the digits on the keypad: its eleven text-less buttons, 1-9, 0, then backspace.</summary>
        static void Press(Phone phone, string digits)
        {
            // Keys are the eleven lines that end in an empty button label, taken in screen order.
            // Digits 1 to 9 map to indexes 0 to 8 and 0 maps to index 9, so pressing 5 taps
            // keys[4]. Backspace, index 10, is never pressed.
            var keys = phone.Screen.Split('\n').Where(l => l.EndsWith(". button: ")).Select(l => l.Trim().Split('.')[0]).Take(11).ToList();
            // Fewer than eleven such buttons means the keypad is not on screen, and the assertion
            // shows the screen as its message.
            Assert.True(keys.Count == 11, phone.Screen);
            foreach (var d in digits)
                phone.Send("tap " + keys[d == '0' ? 9 : d - '1']);
        }

        static void CreatePin(Phone phone, string pin)
        {
            OpenSecurityOptions(phone);
            phone.Tap("tap: Use a PIN Code");
            Press(phone, pin);
            // The PIN is entered twice, each time followed by Save; the second entry is the
            // confirmation.
            phone.Tap("tap: Save");
            Press(phone, pin);
            phone.Tap("tap: Save");
            Assert.Contains("[alert] Success: " + Text("SecurityOptions_Pin"), phone.Screen);
            phone.Send("answer OK");
            Assert.Contains("page: HomePage", phone.Screen);
        }

        /// <summary>
        /// LinkPushTests also uses this to leave a fingerprint-locked account in a data folder.
        /// </summary>
        internal static async Task<Phone> SignInWithFingerprintLock(Backend backend)
        {
            var phone = await Accounts.SignInJane(backend);
            OpenSecurityOptions(phone);
            phone.Tap("tap: " + Text("SecurityOptions_UseFingerprint"));
            Assert.Contains("[alert] Success: " + Text("SecurityOptions_Biometric1"), phone.Screen);
            phone.Send("answer OK");
            Assert.Contains("page: HomePage", phone.Screen);
            return phone;
        }

        [Fact]
        public async Task SecurityOptionsChosenForAnAccountComeBackAtItsNextSignIn()
        {
            await using var backend = await Backend.Start();
            using var phone = await SignInWithFingerprintLock(backend);

            phone.Tap("toolbar: Menu");
            phone.Tap("button: " + Text("HomePage_Logout_MenuButton"));
            phone.Tap("tap: Yes");
            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            phone.Type("entry \"Username\"", Accounts.Username);
            phone.Type("entry \"Password\"", Accounts.Password);
            phone.Tap("tap: Login");
            // Signing in again to the same account brings back Security Options instead of Home.
            Assert.Contains("page: SecurityOptions", phone.Screen);

            phone.Tap("tap: None");
            // Choosing no lock shows a warning alert before Home opens.
            Assert.Contains("[alert] " + Text("SecurityOptions_NoSecuritySet_Title"), phone.Screen);
            phone.Send("answer OK");
            Assert.Contains("page: HomePage", phone.Screen);
        }

        [Fact]
        public async Task NewPinMustBeEnteredTwiceAlikeAndHaveFourDigits()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            OpenSecurityOptions(phone);
            phone.Tap("tap: Use a PIN Code");
            Assert.Contains("page: PinCreation", phone.Screen);

            // Two digits are too few, so the invalid-PIN alert appears.
            Press(phone, "12");
            phone.Tap("tap: Save");
            Assert.Contains("[alert] " + Text("Invalid_PIN"), phone.Screen);
            phone.Send("answer OK");

            Press(phone, "1234");
            phone.Tap("tap: Save");
            Assert.Contains("label: " + Text("Confirm_Pin"), phone.Screen);
            Press(phone, "4321");
            phone.Tap("tap: Save");
            // A mismatched confirmation shows this message, and the PIN must then be entered twice
            // again, as the steps below do.
            Assert.Contains("label: " + Text("PINs_Did_Not_Match"), phone.Screen);

            Press(phone, "1234");
            phone.Tap("tap: Save");
            Press(phone, "1234");
            phone.Tap("tap: Save");
            Assert.Contains("[alert] Success: " + Text("SecurityOptions_Pin"), phone.Screen);
        }

        [Fact]
        public async Task SignedInColdStartOpensWithTheRightPinAndThreeWrongOnesSignOut()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            using (var first = await Accounts.SignInJane(backend))
            {
                dataDir = first.DataDir;
                CreatePin(first, "1234567"); // the seventh digit is not taken
            }
            using (var phone = new Phone(backend, dataDir))
            {
                Assert.Contains("page: PinPage", phone.Screen);
                // Six wrong digits count as one attempt; they show the error without signing out.
                Press(phone, "999999");
                Assert.Contains("label: Incorrect PIN", phone.Screen);
                Press(phone, "123456");
                Assert.Contains("page: HomePage", phone.Screen);
            }
            // The correct PIN keeps the account enrolled on the backend.
            Assert.Contains(backend.State.Devices.Values, d => d["AccountID"] != null);

            using var again = new Phone(backend, dataDir);
            // Twelve presses are two wrong six-digit attempts, one short of signing out; six more
            // presses make the third.
            Press(again, "999999999999");
            Assert.DoesNotContain("[alert] Logout", again.Screen);
            Press(again, "999999");
            Assert.Contains("[alert] Logout", again.Screen);
            again.Send("answer OK");
            Assert.Contains("page: MainMenu", again.Screen);
            // Signing out from the lock clears the account from every device record on the
            // backend.
            Assert.DoesNotContain(backend.State.Devices.Values, d => d["AccountID"] != null);
        }

        [Fact]
        public async Task SignedInColdStartAsksForTheFingerprintAndARefusalOffersRetryAndLogout()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            using (var first = await SignInWithFingerprintLock(backend))
                dataDir = first.DataDir;
            using (var phone = new Phone(backend, dataDir))
            {
                Assert.Contains("page: BioAuthPage", phone.Screen);
                Assert.Contains("waiting: [fingerprint]", phone.Screen);
                phone.Send("answer no");
                Assert.Contains("[alert] Authentication Failed: What would you like to do? [Retry] [Logout]", phone.Screen);
                phone.Send("answer Retry");
                Assert.Contains("waiting: [fingerprint]", phone.Screen);
                phone.Send("answer yes");
                Assert.Contains("page: HomePage", phone.Screen);
            }

            using var again = new Phone(backend, dataDir);
            // Cancelling the fingerprint prompt leads to the same choice; choosing Logout returns
            // to the main menu and unenrols the device.
            again.Send("answer cancel");
            again.Send("answer Logout");
            Assert.Contains("page: MainMenu", again.Screen);
            Assert.DoesNotContain(backend.State.Devices.Values, d => d["AccountID"] != null);
        }
    }
}
