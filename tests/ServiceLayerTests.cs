/*
 * Exercises the app's request classes and managers directly in the test process against a freshly
 * started backend, with no screens in between. A static constructor points the app's data
 * directory at a new temp folder and initialises Xamarin.Forms once for the whole class. Each test
 * then starts its own backend through Start, which also points the app's base URL at it and clears
 * stored Realm data and the user session, so one test's sign-in or downloaded records never reach
 * the next. The first test follows sign-in, settings and the profile download into local storage;
 * the second reads the error fields of failed settings calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NorveNex.Models;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Patients.Profile;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.Settings;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// The app's service layer in this process against the backend: sign-in, the settings and profile download into
    /// Realm, and failed calls as their callers read them.
    /// </summary>
    public class ServiceLayerTests
    {
        /// <summary>
        /// Runs once before the first test of the class, so the directory variables and the Forms
        /// initialisation hold for every test; both variables name the same folder, so whichever
        /// one the app reads stays inside the temp directory.
        /// </summary>
        static ServiceLayerTests()
        {
            var dir = Directory.CreateTempSubdirectory("norvenex-inproc-").FullName;
            Environment.SetEnvironmentVariable("NORVENEX_DATA_DIR", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        }

        static async Task<Backend> Start()
        {
            var backend = await Backend.Start();
            Environment.SetEnvironmentVariable("NORVENEX_BASE_URL", backend.BaseUrl);
            // The data directory is shared by the whole class, so without these two wipes a
            // session or records left by an earlier test would carry over.
            RealmManager.RemoveAll(true);
            UserSession.WipeUserSession();
            return backend;
        }

        [Fact]
        public async Task SignInStoresTheSessionAndTheDownloadFillsRealm()
        {
            await using var backend = await Start();
            await Accounts.RegisterJane(backend);

            // A wrong password must leave no session stored and surface the server's text as
            // UserMessage.
            var wrong = await ValidateCredentialsRequest.ValidateCredentials(Accounts.Username, "Wrong123");
            Assert.Null(UserSession.GetUserSession());
            Assert.Equal("Incorrect username or password.", wrong.UserMessage);

            var result = await ValidateCredentialsRequest.ValidateCredentials(Accounts.Username, Accounts.Password);
            Assert.False(result.IsError);
            var session = UserSession.GetUserSession();
            Assert.Equal(Accounts.JanePatientID, session.UserData.NorveNexPatientID, ignoreCase: true);
            Assert.False(string.IsNullOrEmpty(session.Token));

            // Settings and the profile download both need the session the sign-in above stored, so
            // they must come after it.
            var settings = await SettingsRequest.Settings();
            Assert.False(settings.IsError);
            await ProfileInfoManager.DownloadProfileInfo();

            // Both records are read back from local storage, which shows the download wrote them
            // and linked the patient to the location's Persons.
            var jane = Patient.GetPatientByNorveNexPatientID(Accounts.JanePatientID);
            var lakeside = LocationManager.GetLocationWithDataExchangeIdentifier(Accounts.LakesideDei);
            Assert.Equal("Lakeside Pharmacy", lakeside.LocationName);
            Assert.Contains(jane, lakeside.Persons);
            Assert.Contains(jane.Medications, m => m.DispensedItemName.StartsWith("Lisinopril"));
        }

        [Fact]
        public async Task FailedCallsCarryTheirErrorFields()
        {
            await using var backend = await Start();

            // Start wiped the session and nothing signed in since, so the backend answers 401 and
            // the result carries the sign-in-again message.
            var refused = await ((ISettingsRequest)new SettingsRequest()).Settings();
            Assert.True(refused.IsError);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("Please sign in again.", refused.ErrorMessage);

            // With the base URL pointing where the connection fails, the error becomes a single
            // communication-problem code whose text fills both ErrorMessage and
            // ErrorTextAdditional; Start sets the URL again in the next test, so this change does
            // not carry over.
            Environment.SetEnvironmentVariable("NORVENEX_BASE_URL", "http://127.0.0.1:9");
            var unreachable = await ((ISettingsRequest)new SettingsRequest()).Settings();
            Assert.True(unreachable.IsError);
            Assert.Equal(new[] { (int)ErrorCodeEnum.PRXECommunicationProblem }, unreachable.ErrorCodes);
            Assert.Equal(ErrorCodes.ErrorCodeToText((int)ErrorCodeEnum.PRXECommunicationProblem), unreachable.ErrorMessage);
            Assert.Equal(unreachable.ErrorMessage, unreachable.ErrorTextAdditional);
        }
    }
}
