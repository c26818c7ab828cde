/*
 * Registers the test account through the backend's HTTP routes, then drives a fresh device process
 * from a cold start through sign-in to Home. RegisterJane must run once per backend before any
 * sign-in. SignInJane calls it first unless register is false, which lets a caller register,
 * change the backend's records and only then sign in. The constants name the person, pharmacy and
 * patient records that other test classes share, plus the account's credentials.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// Test data made through the backend's own registration routes: Jane Doe's account at Lakeside Pharmacy.
    /// </summary>
    public static class Accounts
    {
        public const string JanePersonID = "0cb1e29c-658c-4a14-95e6-0af593bd04cf";
        public const string LakesideDei = "6513270e-269e-4d37-b2a7-4de452e6b438";
        public const string JanePatientID = "a170b338-3926-4059-b28c-105d1fb17c23";
        public const string JaneCell = "5550102233";
        public const string Username = "janedoe85";
        public const string Password = "Secret123";

        /// <summary>
        /// A phone from a cold start, signed in as Jane through the Login page and the notification onboarding, on Home.
        /// </summary>
        public static async Task<Phone> SignInJane(Backend backend, bool register = true)
        {
            if (register)
                await RegisterJane(backend);
            var phone = new Phone(backend);
            phone.Tap("tap: " + StartupTests.Text("MainMenu_ButtonText"));
            phone.Type("entry \"Username\"", Username);
            phone.Type("entry \"Password\"", Password);
            phone.Tap("tap: Login");
            phone.Tap("tap: Turn On Notifications");
            // Answers at most five prompts: a permission request gets allow, and any other
            // question gets its first choice. The loop stops once a line of the screen begins with
            // the Home page.
            for (int i = 0; i < 5 && !phone.Screen.StartsWith("page: HomePage") && !phone.Screen.Contains("\npage: HomePage"); i++)
                phone.Send(phone.Screen.Contains("waiting: [permission]") ? "answer allow" : "answer 1");
            Assert.True(phone.Screen.Contains("page: HomePage"), string.Join("\n", phone.Output));
            return phone;
        }

        public static async Task RegisterJane(Backend backend)
        {
            using var http = new HttpClient { BaseAddress = new Uri(backend.BaseUrl + "/services/") };
            var person = new { PersonID = JanePersonID, DataExchangeIdentifier = LakesideDei };
            (await http.PostAsJsonAsync("Account/ValidationCode/Send/v2", person)).EnsureSuccessStatusCode();
            // The code is read back from what the backend recorded as sent to this number, so this
            // call must follow the send.
            var code = backend.State.LastSent(JaneCell);
            (await http.PostAsJsonAsync("Account/RegistrationCode/validate", new { person.PersonID, person.DataExchangeIdentifier, RegistrationCode = code })).EnsureSuccessStatusCode();
            var created = await http.PostAsJsonAsync("users", new
            {
                person.PersonID, person.DataExchangeIdentifier, RegistrationCode = code, Username, Password,
                EmailAddress = "jane@example.com", SMSPhone = JaneCell, TermsOfUseID = 3, SmsTermsID = 4
            });
            Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        }
    }
}
