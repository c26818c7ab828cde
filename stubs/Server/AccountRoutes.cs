// Stand-in for the app's back end: account, sign-in, registration, legal, settings, status and audit routes (under /services).
using System.Text.Json.Nodes;

namespace NorveNex.Server;

public static class AccountRoutes
{
    // ServiceResult values of the framework enum (NorveNex.Framework.ServiceResult) that this server sends.
    public const int Success = 1, UsernamePasswordIncorrect = 5, UsernameNotFound = 10, UsernameFailedValidation = 14, EmailInUse = 18,
        PasswordFailedValidation = 22, PasswordNewMatchesOld = 23, RegistrationCodeInvalid = 34, UserNotFound = 39,
        AuthenticationTokenInvalid = 47, PatientNotFound = 58, PatientUserAlreadyExists = 59, EmailValidateTokenInvalid = 92,
        UsernameInUse = 133, MigrateLegacyUser = 136;
    // Members the app uses but the framework enum does not declare yet: sent by name (Newtonsoft reads enum names).
    public const string RecordUpdated = "RecordUpdated", AccountInformationNotValid = "AccountInformationNotValid",
        FrameworkAccountHasBeenUsed = "Framework_AccountHasBeenUsed", FrameworkAccountNotAuthenticated = "Framework_AccountNotAuthenticated",
        FrameworkAccountNotFound = "Framework_AccountNotFound", FrameworkUniqueUsernameIsRequired = "Framework_UniqueUsernameIsRequired",
        FrameworkUsernameIsNotLongEnough = "Framework_UsernameIsNotLongEnough";

    const string BadLogin = "Incorrect username or password.";

    /// <summary>AdvancedResponse&lt;T&gt; success, with the WasSuccessful flag that RegistrationService reads first.</summary>
    public static IResult Adv(object result) => Web.Json(new { WasSuccessful = true, Result = result, ServiceResultDetails = new object[0] });

    /// <summary>AdvancedResponse failure: a message the app shows, and optionally a wait (the countdown page).</summary>
    public static IResult AdvFail(string title, string message, int? waitSeconds = null) => Web.Json(new
    {
        WasSuccessful = false, DisplayErrorTitle = title, DisplayErrorMessage = message, CancelButtonText = waitSeconds == null ? "OK" : null,
        WaitTimeSeconds = waitSeconds, RetryButtonText = waitSeconds == null ? null : "Try Again", MainMenuButtonText = waitSeconds == null ? null : "Main Menu",
    });

    /// <summary>ResultListWithData&lt;T&gt; failure: in-body error fields (HTTP 200), the message also in Codes.</summary>
    public static IResult ListFail(int code, string message, object data = null) =>
        Web.Json(new { Codes = new[] { new { Result = code, Message = message } }, Data = data, ErrorTextAdditional = message });

    public static IResult ListOk(object data, string message = null) =>
        Web.Json(new { Codes = new[] { new { Result = Success, Message = message } }, Data = data });

    public static IResult Error(string message, int? code = null) =>
        Web.Json(new { ErrorTextAdditional = message, ErrorCodes = code == null ? null : new[] { code.Value } });

    public static string Mask(string phone)
    {
        string d = Web.Digits(phone);
        return d.Length >= 10 ? $"({d[^10..^7]}) ***-{d[^4..]}" : d;
    }

    /// <summary>The cell numbers of a pharmacy record in the masked form the app matches against (area code + last four).</summary>
    public static object[] ValidationNumbers(PersonRecord r) =>
        (r?.Phones ?? new()).Where(p => string.Equals(p.Type, "Cell", StringComparison.OrdinalIgnoreCase) || string.Equals(p.Type, "Mobile", StringComparison.OrdinalIgnoreCase))
            .Select(p => (object)new { PatientPhoneID = p.PatientPhoneID, PhoneNumber = Mask(p.PhoneNumber) }).ToArray();

    /// <summary>The app's AccountUser.</summary>
    public static object UserData(State s, Account a, Session session)
    {
        var ph = s.Pharmacy(a.PrimaryDei);
        var (patient, record) = s.Person(a.PrimaryPersonID, a.PrimaryDei);
        return new
        {
            GlobalUserID = a.GlobalUserID.ToString(), UserName = a.Username, a.FirstName, a.LastName, EmailAddress = a.Email, SMSPhone = a.SmsPhone,
            ValidationPhoneNumbers = ValidationNumbers(record), PasswordExpiredOn = DateTimeOffset.UtcNow.AddYears(1), PasswordExpired = false,
            SessionID = session?.Sid, AccountType = 1, PreferredName = patient?.PreferredName, EntityStatus = 1,
            NorveNexPatientID = a.NorveNexPatientID.ToString(), PrimaryPersonID = a.PrimaryPersonID.ToString(),
            PrimaryDataExchangeIdentifier = a.PrimaryDei.ToString(), PrimaryAuthenticationLocationID = ph?.AuthenticationLocationID.ToString(),
            TermsAcceptanceRequired = a.AcceptedTermsID < s.TermsOfUseID, SMSTermsAcceptanceRequired = a.AcceptedSmsTermsID < s.SmsTermsID,
            CurrentTermsOfUseID = a.AcceptedTermsID.ToString(), CurrentTermsAgreedOn = a.TermsAgreedOn, a.LastLoginOn, LastSessionLoginOn = session?.Created,
        };
    }

    /// <summary>The app's AuthenticationResult for a new session.</summary>
    public static object SignedIn(State s, Account a)
    {
        var session = s.NewSession(a);
        a.LastLoginOn = session.Created;
        return new
        {
            ResultCode = Success, Succeeded = true, Token = s.AccessToken(a, session), RefreshToken = session.RefreshToken, UserSessionID = session.Sid,
            GlobalUserID = a.GlobalUserID.ToString(), UserData = UserData(s, a, session), UserBornOn = s.Patient(a.NorveNexPatientID)?.BornOn ?? DateTime.MinValue,
            IsGlobalIDUsernameNotInUse = false, IsUsernameValidForGlobalID = true,
            AuthenticationLocationID = s.Pharmacy(a.PrimaryDei)?.AuthenticationLocationID.ToString(),
        };
    }

    /// <summary>The AuthenticationResult of a previous app's account: 136 with its data, for the upgrade wizard.</summary>
    static object LegacyResult(State s, LegacyAccount l)
    {
        var (patient, record) = s.Person(l.PersonID, l.DataExchangeIdentifier);
        return new
        {
            ResultCode = MigrateLegacyUser, Succeeded = false, ErrorCodes = new[] { MigrateLegacyUser }, UserMessage = "Your account needs to be upgraded.",
            UserData = new
            {
                GlobalUserID = l.GlobalUserID.ToString(), UserName = l.Username, patient.FirstName, patient.LastName, EmailAddress = l.Email, SMSPhone = l.SmsPhone,
                ValidationPhoneNumbers = ValidationNumbers(record), PrimaryPersonID = l.PersonID.ToString(), PrimaryDataExchangeIdentifier = l.DataExchangeIdentifier.ToString(),
            },
            UserBornOn = patient.BornOn, IsGlobalIDUsernameNotInUse = s.AccountByName(l.Username) == null,
            IsUsernameValidForGlobalID = s.BreaksRule("UsernameValidationRule", l.Username, "Username") == null,
            AuthenticationLocationID = s.Pharmacy(l.DataExchangeIdentifier)?.AuthenticationLocationID.ToString(),
        };
    }

    static string Sub(string html, string pharmacyName) => html?.Replace("#PharmacyName#", pharmacyName ?? "your pharmacy");

    static Code LiveCode(State s, Guid? personId, Guid? dei) =>
        s.Codes.LastOrDefault(c => c.PersonID == personId && (dei == null || c.Dei == dei) && !c.Consumed && c.Expires > DateTimeOffset.UtcNow);

    static bool CodeValidated(State s, Guid? personId, Guid? dei, string value) =>
        LiveCode(s, personId, dei) is { Validated: true } c && string.Equals(c.Value, value?.Trim(), StringComparison.OrdinalIgnoreCase);

    public static void Map(RouteGroupBuilder g, State s)
    {
        // ---- Sign-in and sessions ----

        g.MapPost("/Account/Login", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var a = s.AccountByName(b.Str("Username"));
            if (a == null && s.Legacy(l => string.Equals(l.Username, b.Str("Username")?.Trim(), StringComparison.OrdinalIgnoreCase)) is LegacyAccount legacy && legacy.Password == b.Str("Password"))
                return Web.Json(LegacyResult(s, legacy));
            if (a == null)
                return Web.Json(new { ResultCode = UsernameNotFound, Succeeded = false, UserMessage = BadLogin, ErrorCodes = new[] { 5 } });
            if (!State.CheckPassword(a, b.Str("Password")))
                return Web.Json(new { ResultCode = UsernamePasswordIncorrect, Succeeded = false, UserMessage = BadLogin, ErrorCodes = new[] { 5 } });
            if (!a.EmailValidated)
                return Web.Json(new
                {
                    ResultCode = AccountInformationNotValid, Succeeded = false, ErrorCodes = new[] { 13 },
                    UserMessage = "Please validate your account with the code we emailed to " + a.Email + ".",
                });
            return Web.Json(SignedIn(s, a));
        });

        g.MapPost("/app/legacytoken", async (HttpRequest r) =>
        {
            string token = (await Web.Body(r)).Str("SecurityToken");
            var legacy = s.Seed.LegacyAccounts.FirstOrDefault(l => token != null && l.SecurityToken == token);
            // An upgraded account signs in as the account made from it; one not yet upgraded is to be upgraded.
            if (legacy != null && s.AccountForPatient(s.Person(legacy.PersonID).Patient.NorveNexPatientID) is Account upgraded)
                return Web.Json(SignedIn(s, upgraded));
            if (legacy != null && !legacy.Upgraded)
                return Web.Json(LegacyResult(s, legacy));
            return Web.Json(new { ResultCode = AuthenticationTokenInvalid, Succeeded = false, UserMessage = "No account from a previous app was found.", ErrorCodes = new[] { 1 } });
        });

        g.MapGet("/account/getuserinfo", (HttpRequest r) =>
        {
            var (a, session) = Who(s, r);
            return a == null ? Web.Text("Not signed in.", 401) : Web.Json(UserData(s, a, session));
        });

        g.MapPut("/Account/Token/User", (HttpRequest r) =>
        {
            var a = s.Caller(r);
            return a == null ? Web.Text("Not signed in.", 401) : Web.Json(new { UserID = a.GlobalUserID.ToString(), Message = "User is up to date." });
        });

        g.MapGet("/auth/norvenex-token", (HttpRequest r) =>
        {
            var (a, session) = Who(s, r);
            if (a == null) return Web.Json(new { Result = AuthenticationTokenInvalid, Message = "Not signed in." }, 401);
            return Web.Json(new
            {
                Result = Success,
                Data = new
                {
                    access_token = s.AccessToken(a, session, "norvenex"), isUserAbsentLocally = false, firstName = a.FirstName, lastName = a.LastName,
                    smsPhoneNumber = a.SmsPhone, globalUserID = a.GlobalUserID.ToString(),
                },
            });
        });

        // ---- Credentials ----

        g.MapPost("/Account/ChangePassword", async (HttpRequest r) =>
        {
            var (a, session) = Who(s, r);
            var b = await Web.Body(r);
            if (a == null || b.Guid("GlobalUserID") is Guid id && id != a.GlobalUserID) return Error("Please sign in again.", 1);
            string next = b.Str("NewPassword") ?? b.Str("Password");
            if (!State.CheckPassword(a, b.Str("CurrentPassword"))) return Error("Your current password is not correct.", 7);
            if (s.BreaksPasswordRules(next, a.Username) is string broken) return Error(broken, 18);
            if (State.CheckPassword(a, next)) return Error("Your new password must be different from your current password.", 18);
            State.SetPassword(a, next);
            foreach (var other in s.Sessions.Values.Where(x => x.AccountId == a.GlobalUserID && x != session).ToList()) s.Sessions.Remove(other.Sid);
            return Web.Json(new { });
        });

        g.MapPost("/Account/ForgotPassword", async (HttpRequest r) =>
        {
            var a = s.AccountByName((await Web.Body(r)).Str("Username"));
            if (a == null) return Error("We could not find an account with that username.", 10);
            string token = State.Token();
            s.ResetTokens[token] = (a.GlobalUserID, DateTimeOffset.UtcNow.AddHours(1));
            s.Send("email", a.Email, "reset-link", $"{r.Scheme}://{r.Host}/services/Account/ResetPassword?token={token}");
            return Web.Json(new { });
        });

        g.MapPost("/Account/ForgotUsername", async (HttpRequest r) =>
        {
            string email = (await Web.Body(r)).Str("EmailAddress")?.Trim();
            var found = s.Accounts.Where(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
            if (!found.Any()) return Error("We could not find an account with that email address.", 10);
            foreach (var a in found) s.Send("email", a.Email, "username", a.Username);
            return Web.Json(new { });
        });

        g.MapPost("/Account/UpdateUser", async (HttpRequest r) =>
        {
            var (a, session) = Who(s, r);
            var b = await Web.Body(r);
            if (a == null || b.Guid("GlobalUserID") is Guid id && id != a.GlobalUserID)
                return Web.Json(new { ErrorTextAdditional = "Please sign in again.", Message = "Please sign in again." });
            if (!State.CheckPassword(a, b.Str("Password")))
                return Web.Json(new { ErrorTextAdditional = "Your password is not correct.", Message = "Your password is not correct." });
            string username = b.Str("Username"), email = b.Str("EmailAddress")?.Trim().ToLowerInvariant();
            string broken = username == null ? null
                : s.BreaksRule("UsernameValidationRule", username, "Username")
                  ?? (s.AccountByName(username) is Account other && other != a ? $"The username {username} is already taken." : null);
            broken ??= email == null ? null
                : s.BreaksRule("EmailValidationRule", email, "Email")
                  ?? (s.Accounts.Any(x => x != a && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)) ? "That email address is used by another account." : null);
            if (broken != null) return Web.Json(new { ErrorTextAdditional = broken, Message = broken });
            if (username != null) a.Username = username;
            if (b.Str("FirstName") is string first) a.FirstName = first;
            if (b.Str("LastName") is string last) a.LastName = last;
            if (b.Str("SmsPhone") is string phone) a.SmsPhone = phone;
            if (email != null && !string.Equals(email, a.Email, StringComparison.OrdinalIgnoreCase))
            {
                // A new address must be confirmed: until then sign-in answers "account information not valid".
                a.Email = email;
                a.EmailValidated = false;
                a.EmailToken = s.NewCode();
                s.Send("email", email, "validation-token", a.EmailToken);
            }
            r.HttpContext.Response.Headers["Authorization"] = "Bearer " + s.AccessToken(a, session);
            return Web.Json(new { Message = "Your profile was updated.", Audit_Message = "UpdateUser" });
        });

        g.MapDelete("/Account/{globalUserId}", (HttpRequest r, string globalUserId) =>
        {
            var a = s.Caller(r);
            if (a == null || !Guid.TryParse(globalUserId, out var id) || id != a.GlobalUserID) return Error("Please sign in again.", 1);
            foreach (var p in s.Group(a)) { p.GroupOwnerID = null; p.Linked.Clear(); }
            s.EndSessions(a.GlobalUserID);
            s.Accounts.Remove(a);
            return Web.Json(new { });
        });

        g.MapPost("/Account/ValidateUserAccount", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var a = s.AccountByName(b.Str("Username"));
            string token = Web.Digits(b.Str("EmailToken")) is { Length: > 0 } d ? d : b.Str("EmailToken")?.Trim();
            if (a == null) return ListFail(UserNotFound, "We could not find an account with that username.");
            if (a.EmailValidated) return ListOk(new { GlobalUserID = a.GlobalUserID, Username = a.Username, EmailAddress = a.Email, ResultMessage = "Already validated." });
            if (!string.Equals(token, a.EmailToken, StringComparison.OrdinalIgnoreCase))
                return ListFail(EmailValidateTokenInvalid, "That email validation code is not correct.");
            a.EmailValidated = true;
            a.EmailToken = null;
            return ListOk(new { GlobalUserID = a.GlobalUserID, Username = a.Username, EmailAddress = a.Email, ResultMessage = "Validated." });
        });

        g.MapPost("/Account/ResendEmailValidationToken", async (HttpRequest r) =>
        {
            var a = s.AccountByName((await Web.Body(r)).Str("Username"));
            if (a == null) return ListFail(UserNotFound, "We could not find an account with that username.");
            if (a.EmailValidated) return ListFail(Success, "This account is already validated.");
            a.EmailToken = s.NewCode();
            s.Send("email", a.Email, "validation-token", a.EmailToken);
            return ListOk(new { Username = a.Username, EmailAddress = a.Email });
        });

        // ---- Registration ----

        g.MapGet("/Account/Registration/Settings", () =>
        {
            var settings = (JsonObject)s.Config.Registration.DeepClone();
            settings["TermsOfUseID"] = s.TermsOfUseID;
            settings["TermsOfUseHTML"] = Sub(s.Legal(1)?.Content, null);
            settings["SmsTerms"] = s.Config.SmsTerms.DeepClone();
            return Web.Json(new { Result = settings, ServiceResultDetails = new object[0] });
        });

        g.MapPost("/Account/Registration/Lookup", async (HttpRequest r) => Lookup(s, await Web.Body(r)));

        g.MapPost("/Account/validationcode/send/v1", async (HttpRequest r) => SendCode(s, await Web.Body(r)));
        g.MapPost("/Account/ValidationCode/Send/v2", async (HttpRequest r) => SendCode(s, await Web.Body(r)));

        g.MapPost("/Account/RegistrationCode/validate", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var code = LiveCode(s, b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"));
            string given = b.Str("RegistrationCode")?.Trim();
            if (code == null) return AdvFail("Code Expired", "That code has expired. Please ask for a new one.");
            if (!string.Equals(code.Value, given, StringComparison.OrdinalIgnoreCase))
            {
                if (++code.Attempts >= s.Config.MaxCodeAttempts)
                {
                    code.Consumed = true;
                    return AdvFail("Too Many Attempts", "That code was entered wrong too many times. Please wait, then ask for a new code.", s.Config.WaitTimeSeconds);
                }
                return AdvFail("Invalid Code", "The code you entered is not correct. Please try again.");
            }
            code.Validated = true;
            // The onboarding wizard (its request carries ReturnAdvancedResponse) proceeds on RecordUpdated, the newer one on Success.
            return b.ContainsKey("ReturnAdvancedResponse") ? Adv(RecordUpdated) : Adv(Success);
        });

        g.MapPost("/Account/CheckRegistrationUsername", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            string username = b.Str("Username")?.Trim();
            var (patient, record) = s.Person(b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"));
            if (patient == null || !CodeValidated(s, b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"), b.Str("RegistrationCode")))
                return ListFail(RegistrationCodeInvalid, "Your verification code has expired. Please start again.");
            if (s.BreaksRule("UsernameValidationRule", username, "Username") is string broken) return ListFail(UsernameFailedValidation, broken, new { Username = username });
            if (s.AccountByName(username) != null) return ListFail(UsernameInUse, $"The username {username} is already taken.", new { Username = username });
            return ListOk(new
            {
                Username = username, IsUsernameValid = true, IsUsernameAvailable = true, NewGlobalID = true, PersonID = record.PioneerPersonID,
                DataExchangeIdentifier = record.DataExchangeIdentifier, FirstName = patient.FirstName, NorveNexPatientID = patient.NorveNexPatientID,
                AuthenticationLocationID = s.Pharmacy(record.DataExchangeIdentifier)?.AuthenticationLocationID,
            });
        });

        g.MapPost("/Account/Password/Update", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var a = s.AccountByName(b.Str("Username"));
            if (a == null) return AdvFail("Account Not Found", "We could not find an account with that username.");
            var persons = s.Patient(a.NorveNexPatientID)?.Records.Select(x => x.PioneerPersonID).ToList() ?? new();
            var code = s.Codes.LastOrDefault(c => persons.Contains(c.PersonID) && c.Validated && !c.Consumed && c.Expires > DateTimeOffset.UtcNow
                                                  && string.Equals(c.Value, b.Str("ValidationCode")?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (code == null) return AdvFail("Code Expired", "Your verification code has expired. Please start again.");
            string password = b.Str("Password");
            if (s.BreaksPasswordRules(password, a.Username) is string broken) return AdvFail("Invalid Password", broken);
            if (State.CheckPassword(a, password)) return AdvFail("Invalid Password", "Your new password must be different from your current password.");
            State.SetPassword(a, password);
            code.Consumed = true;
            s.EndSessions(a.GlobalUserID);
            return Adv(Success);
        });

        g.MapPost("/users", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            IResult Fail(int code, string message, int status = 400) => Web.Json(new { Result = code, Message = message }, status);
            var (patient, record) = s.Person(b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"));
            if (patient == null) return Fail(PatientNotFound, "We could not find your pharmacy record.", 404);
            var code = LiveCode(s, record.PioneerPersonID, record.DataExchangeIdentifier);
            if (!CodeValidated(s, record.PioneerPersonID, record.DataExchangeIdentifier, b.Str("RegistrationCode")))
                return Fail(RegistrationCodeInvalid, "Your verification code has expired. Please start again.");
            if (s.AccountForPatient(patient.NorveNexPatientID) is Account existing)
                return Fail(PatientUserAlreadyExists, $"An account already exists for {patient.FirstName}. Sign in as {existing.Username}.", 409);
            string username = b.Str("Username")?.Trim(), password = b.Str("Password"), email = b.Str("EmailAddress")?.Trim().ToLowerInvariant();
            if (s.BreaksRule("UsernameValidationRule", username, "Username") is string badName) return Fail(UsernameFailedValidation, badName);
            if (s.AccountByName(username) != null) return Fail(UsernameInUse, $"The username {username} is already taken.", 409);
            if (s.BreaksPasswordRules(password, username) is string badPassword) return Fail(PasswordFailedValidation, badPassword);
            if (!string.IsNullOrEmpty(email) && s.Accounts.Any(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)))
                return Fail(EmailInUse, "That email address is used by another account.", 409);
            var a = new Account
            {
                Username = username, Email = string.IsNullOrEmpty(email) ? patient.EmailAddress : email, SmsPhone = Web.Digits(b.Str("SMSPhone")),
                FirstName = b.Str("FirstName") ?? patient.FirstName, LastName = b.Str("LastName") ?? patient.LastName,
                NorveNexPatientID = patient.NorveNexPatientID, PrimaryDei = record.DataExchangeIdentifier, PrimaryPersonID = record.PioneerPersonID,
                AcceptedTermsID = b.Int("TermsOfUseID") ?? 0, AcceptedSmsTermsID = b.Int("SmsTermsID") ?? 0, TermsAgreedOn = DateTimeOffset.UtcNow,
            };
            State.SetPassword(a, password);
            s.Accounts.Add(a);
            patient.GroupOwnerID = patient.NorveNexPatientID;
            patient.Linked.Clear();
            patient.Linked.Add(record.DataExchangeIdentifier);
            if (a.AcceptedSmsTermsID > 0) record.SmsTermsAccepted = true;
            if (b.Bool("IsNorveNexLegacyAccount") == true && s.Legacy(l => string.Equals(l.Username, b.Str("LegacyUsername"), StringComparison.OrdinalIgnoreCase)) is LegacyAccount upgraded)
                upgraded.Upgraded = true;
            code.Consumed = true;
            return Web.Json(new { Result = Success, Data = SignedIn(s, a) });
        });

        // The older one-page registration form: the rules as single patterns, availability, an existing account, security questions.
        g.MapGet("/Account/GetUserDataValidationSettings", () =>
        {
            var reg = s.Config.Registration;
            return Web.Json(new
            {
                UsernameValidators = Validators(reg.Obj("UsernameValidationRule"), "Username"), PasswordValidators = Validators(reg.Obj("PasswordValidationRule"), "Password"),
                EmailValidators = Validators(reg.Obj("EmailValidationRule"), "Email"), MaxEmailLength = reg.Obj("EmailValidationRule").Int("MaximumLength") ?? 255,
                RegexPhone = reg.Obj("CellPhoneValidationRule").Objs("Validations").FirstOrDefault()?.Str("Regex"),
                SecurityQuestionCount = s.Config.SecurityQuestions?.Count ?? 0, MinimumUserAge = reg.Int("MinimumUserAge") ?? 0,
            });
        });

        g.MapPost("/Account/CanRegisterAsUser", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            string username = b.Str("username")?.Trim();
            var a = s.AccountByName(username);
            string code = a != null
                ? (!State.CheckPassword(a, b.Str("password")) ? FrameworkUniqueUsernameIsRequired : a.EmailValidated ? FrameworkAccountHasBeenUsed : FrameworkAccountNotAuthenticated)
                : (username?.Length ?? 0) < (s.Config.Registration.Obj("UsernameValidationRule").Int("MinimumLength") ?? 1) ? FrameworkUsernameIsNotLongEnough : null;
            return Web.Json(new { Codes = new object[] { new { Result = code ?? (object)Success } }, Data = new object[0] });
        });

        g.MapPost("/Account/CheckExistingUser", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var a = s.AccountByName(b.Str("username")?.Trim());
            if (a == null) return Web.Json(new { Codes = new[] { new { Result = FrameworkAccountNotFound, Message = "We could not find that account." } }, ErrorTextAdditional = "We could not find that account." });
            if (!State.CheckPassword(a, b.Str("password"))) return ListFail(UsernamePasswordIncorrect, BadLogin);
            return ListOk(new { UserID = a.GlobalUserID, Username = a.Username, EmailAddress = a.Email, SecurityQuestions = new object[0] });
        });

        g.MapPost("/Account/GetSecurityQuestions", () => Web.Json(s.Config.SecurityQuestions ?? new JsonArray()));

        // The newer (hosted sign-in) wizard: link the pharmacy patient, then the signed-in account to it.
        g.MapPost("/Patients", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var (patient, record) = s.Person(b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"));
            if (patient == null || !string.Equals(patient.LastName, b.Str("LastName")?.Trim(), StringComparison.OrdinalIgnoreCase)
                || b.Date("BornOn") is DateTimeOffset born && born.DateTime.Date != patient.BornOn.Date)
                return Error("We could not find your pharmacy record.", 2);
            return Web.Json(new { NorveNexPatientID = patient.NorveNexPatientID.ToString() });
        });

        g.MapPost("/Users/GlobalIDUser", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            var patient = s.Patient(b.Guid("NorveNexPatientID"));
            if (a == null) return Error("Please sign in again.", 1);
            if (patient == null) return Error("We could not find your pharmacy record.", 2);
            if (s.AccountForPatient(patient.NorveNexPatientID) is Account other && other != a) return Error("This patient already has an account.", 15);
            var record = patient.Records.FirstOrDefault(x => LiveCode(s, x.PioneerPersonID, x.DataExchangeIdentifier) is { Validated: true }) ?? patient.Records.First();
            a.NorveNexPatientID = patient.NorveNexPatientID;
            a.PrimaryDei = record.DataExchangeIdentifier;
            a.PrimaryPersonID = record.PioneerPersonID;
            a.Email = b.Str("EmailAddress") ?? a.Email;
            patient.GroupOwnerID = patient.NorveNexPatientID;
            if (!patient.Linked.Contains(record.DataExchangeIdentifier)) patient.Linked.Add(record.DataExchangeIdentifier);
            return Web.Json(new { });
        });

        // ---- Legal documents and terms ----

        g.MapGet("/Mobile/Legal/{type:int}", (int type) =>
            s.Legal(type) is LegalDoc d ? Web.Json(new { ID = d.ID, Content = Sub(d.Content, null), d.UserAcceptanceRequired }) : Web.Text("No such document.", 404));

        g.MapPost("/Mobile/Legal/{type:int}", async (HttpRequest r, int type) =>
        {
            var b = await Web.Body(r);
            var d = s.Legal(type);
            if (d == null || b.Int("legalDocumentID") != d.ID)
                return Web.Json(new { Successful = false, Message = "This document has changed. Please read the current version." });
            if (type == 1 && s.Caller(r) is Account a) { a.AcceptedTermsID = d.ID; a.TermsAgreedOn = DateTimeOffset.UtcNow; }
            return Web.Json(new { Successful = true });
        });

        g.MapPost("/Account/Legal/TermsOfUse", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Web.Text("Not signed in.", 401);
            if (b.Int("LegalDocumentID") is not int id || s.Seed.LegalDocuments.All(d => d.Type != 1 || d.ID != id)) return Web.Text("Unknown terms of use.", 400);
            a.AcceptedTermsID = Math.Max(a.AcceptedTermsID, id);
            a.TermsAgreedOn = DateTimeOffset.UtcNow;
            return Web.Text("true");
        });

        g.MapGet("/Account/Legal/TermsOfUse", (HttpRequest r) =>
        {
            var d = s.Legal(1);
            var ph = Guid.TryParse(r.Query("dataExchangeIdentifier"), out var dei) ? s.Pharmacy(dei) : null;
            if (d == null) return Web.Text("No terms of use.", 404);
            return Web.Json(new { ID = d.ID, Content = Sub(d.Content, ph?.Name), UserAcceptanceRequired = true });
        });

        g.MapPost("/Account/Legal/SmsTerms/Accept", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var (patient, record) = s.Person(b.Guid("PioneerPersonID") ?? b.Guid("PersonID"), b.Guid("DataExchangeIdentifier") ?? b.Guid("DEI"));
            if (record == null) return AdvFail("Record Not Found", "We could not find your pharmacy record.");
            if ((b.Int("SmsTermsID") ?? s.SmsTermsID) != s.SmsTermsID) return AdvFail("Terms Changed", "The text message terms have changed. Please read them again.");
            record.SmsTermsAccepted = true;
            return Adv(Success);
        });

        g.MapPost("/Account/Legal/SmsTermsOfUse/Audit", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var a = s.Caller(r) ?? s.AccountById(b.Guid("GlobalUserID"));
            var (_, record) = s.Person(b.Guid("PioneerPersonID"), b.Guid("DataExchangeIdentifier"));
            bool optIn = (b.Int("Opt") ?? 1) == 1;
            if (a != null) a.AcceptedSmsTermsID = optIn ? Math.Max(a.AcceptedSmsTermsID, b.Int("TermsID") ?? s.SmsTermsID) : 0;
            if (record != null) record.SmsTermsAccepted = optIn;
            return a == null && record == null ? AdvFail("Not Found", "We could not find your account.") : Adv(Success);
        });

        // ---- Settings, version, status, dashboard, audit ----

        g.MapGet("/Mobile/Settings", (HttpRequest r) =>
        {
            var a = s.Caller(r);
            if (a == null) return Web.Json(new { ErrorTextAdditional = "Please sign in again.", ErrorCodes = new[] { 1 } }, 401);
            var group = s.Group(a);
            return Web.Json(new
            {
                GroupOwnerID = a.NorveNexPatientID,
                Patients = group.Select(p => PatientJson(s, a, p, group)).ToList(),
                LatestVersionInfo = s.Config.LatestVersionInfo,
            });
        });

        g.MapPost("/Mobile/VersionSettings", async (HttpRequest r) =>
        {
            await Web.Body(r);
            var version = s.Config.LatestVersionInfo;
            return Adv(new
            {
                SmsTerms = s.Config.SmsTerms,
                VersionCheckResult = new
                {
                    HtmlBody = version.Str("HtmlBody"), IgnoreAllowed = version.Bool("IgnoreAllowed"), IsVersionAvailable = version.Bool("IsVersionAvailable"),
                    AvailableVersionNumber = version.Str("AvailableVersionNumber"), LatestVersionID = version.Guid("LatestVersionID"),
                },
            });
        });

        g.MapGet("/ServiceStatus", () => Web.Json(s.Config.ServiceStatus));

        g.MapGet("/Dashboard/MostRelevantMessage", (HttpRequest r) =>
        {
            var a = s.Caller(r);
            if (a == null) return Web.Json(new { ErrorTextAdditional = "Please sign in again.", ErrorCodes = new[] { 1 } }, 401);
            var refills = CareRoutes.RefillInfos(s, a, null, null, inProgressOnly: true);
            if (refills.Any())
                return Web.Json(new
                {
                    MessageType = 4, Message = refills.Count == 1 ? "1 refill in progress" : $"{refills.Count} refills in progress",
                    ActionText = "View refills", ActionPayload = Web.ToJson(refills),
                });
            if ((s.Config.ServiceStatus.Int("Status") ?? 2) != 2)
                return Web.Json(new
                {
                    MessageType = 2, Message = s.Config.ServiceStatus.Str("StatusMessage") ?? "Service notice", ActionPayload = Web.ToJson(s.Config.ServiceStatus),
                });
            return Web.Json(new { MessageType = 1 });
        });

        g.MapPost("/General/Onboarding/AuditLogEvent", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            b["ReceivedOn"] = DateTimeOffset.UtcNow;
            s.AuditEvents.Add(b);
            return Web.Json(new { ServiceResult = Success, Details = new object[0], Succeeded = true });
        });
    }

    public static (Account, Session) Who(State s, HttpRequest r)
    {
        var a = s.Caller(r);
        if (a == null) return (null, null);
        foreach (string raw in new[] { r.Header("Authorization"), r.Header("evvorio-SecurityToken") })
            if (s.Verify(raw?.Split(' ').Last()) is JsonObject claims && s.Sessions.TryGetValue(claims.Str("sid") ?? "", out var session))
                return (a, session);
        return (a, null);
    }

    public static object PatientJson(State s, Account a, Patient p, List<Patient> group) => new
    {
        GroupOwnerID = a.NorveNexPatientID, NorveNexPatientID = p.NorveNexPatientID,
        DataExchangeIdentifier = p.NorveNexPatientID == a.NorveNexPatientID ? a.PrimaryDei : p.Linked.FirstOrDefault(),
        IsPrimary = p.NorveNexPatientID == a.NorveNexPatientID, p.Salutation, p.FirstName, p.MiddleName, p.LastName, p.Suffix, p.Age, p.PreferredName,
        BornOn = (DateTime?)p.BornOn, p.Gender, DisplayName = p.DisplayName, p.EmailAddress,
        GlobalUserID = s.AccountForPatient(p.NorveNexPatientID)?.GlobalUserID, UserName = s.AccountForPatient(p.NorveNexPatientID)?.Username,
        IsGroupOwner = p.NorveNexPatientID == a.NorveNexPatientID, IsGroupMember = p.NorveNexPatientID != a.NorveNexPatientID,
        GroupNorveNexPatientIDs = group.Select(x => x.NorveNexPatientID).ToList(),
    };

    /// <summary>A registration rule as the one pattern the older form checks (length and each validation as look-aheads), with its message.</summary>
    static object[] Validators(JsonObject rule, string field)
    {
        int min = rule.Int("MinimumLength") ?? 1, max = rule.Int("MaximumLength") ?? 255;
        var checks = rule.Objs("Validations").ToList();
        string message = string.Join(" ", checks.Select(v => v.Str("ErrorMessage")).Prepend($"{field} must be {min} to {max} characters."));
        return new object[] { new { ValidationTypeID = checks.FirstOrDefault()?.Int("ValidationTypeID") ?? 0, UserMessage = message, ErrorMessage = message,
            Regex = $"^(?=.{{{min},{max}}}$)" + string.Concat(checks.Select(v => $"(?=.*?(?:{v.Str("Regex")}))")) } };
    }

    /// <summary>Registration look-up: the person's pharmacy records by name and birth date, narrowed by pharmacy and cell phone.</summary>
    static IResult Lookup(State s, JsonObject b)
    {
        DateTime? born = b.Date("DateOfBirth")?.DateTime.Date;
        string first = b.Str("FirstName")?.Trim(), last = b.Str("LastName")?.Trim(), cell = Web.Digits(b.Str("CellPhoneNumber"));
        if (cell.Length == 11 && cell[0] == '1') cell = cell[1..];
        var matches = (from p in s.Seed.Patients
                       where string.Equals(p.FirstName, first, StringComparison.OrdinalIgnoreCase) && string.Equals(p.LastName, last, StringComparison.OrdinalIgnoreCase) && p.BornOn.Date == born
                       from rec in p.Records
                       where b.Guid("LocationDEI") is not Guid dei || rec.DataExchangeIdentifier == dei
                       where b.Guid("PioneerPersonID") is not Guid pid || rec.PioneerPersonID == pid
                       select (Patient: p, Record: rec)).ToList();
        var byPhone = matches.Where(m => m.Record.Phones.Any(ph => Web.Digits(ph.PhoneNumber).EndsWith(cell) && cell.Length >= 10)).ToList();
        if (byPhone.Any()) matches = byPhone;
        if (!matches.Any())
            return Adv(new { ResponseType = 3, LocationChoiceDetails = new object[0] });

        object Detail((Patient Patient, PersonRecord Record) m)
        {
            var ph = s.Pharmacy(m.Record.DataExchangeIdentifier);
            return new
            {
                ValidationPhoneNumbers = ValidationNumbers(m.Record), LocationDEI = ph.DataExchangeIdentifier, SupportCenterLocationID = ph.AuthenticationLocationID,
                PioneerPersonID = m.Record.PioneerPersonID, LocationName = ph.Name, LocationAddress = $"{ph.AddressLine1} {ph.AddressLine2}".Trim(),
                LocationCity = ph.City, LocationStateCode = ph.State, LocationZipCode = ph.ZIP, LocationPhoneNumber = ph.Phone,
            };
        }

        var account = s.AccountForPatient(matches[0].Patient.NorveNexPatientID);
        if (account != null)
        {
            // Someone already registered: show that account's pharmacy record first.
            var primary = matches.OrderBy(m => m.Record.PioneerPersonID == account.PrimaryPersonID ? 0 : 1).First();
            return Adv(new
            {
                ResponseType = 4, LocationChoiceDetails = new[] { Detail(primary) }, GlobalUserID = account.GlobalUserID, Username = account.Username,
                EmailAddress = account.Email, SmsTermsAccepted = account.AcceptedSmsTermsID >= s.SmsTermsID, ValidationPhoneNumbers = ValidationNumbers(primary.Record),
            });
        }
        if (s.Legacy(l => matches.Any(m => m.Record.PioneerPersonID == l.PersonID)) is LegacyAccount legacy)
        {
            // A previous app's account, not upgraded yet.
            var found = matches.First(m => m.Record.PioneerPersonID == legacy.PersonID);
            return Adv(new
            {
                ResponseType = 5, LocationChoiceDetails = new[] { Detail(found) }, GlobalUserID = legacy.GlobalUserID, Username = legacy.Username,
                EmailAddress = legacy.Email, SmsTermsAccepted = found.Record.SmsTermsAccepted, ValidationPhoneNumbers = ValidationNumbers(found.Record),
            });
        }
        return Adv(new
        {
            ResponseType = matches.Count == 1 ? 1 : 2, LocationChoiceDetails = matches.Select(Detail).ToList(),
            SmsTermsAccepted = matches.Count == 1 ? matches[0].Record.SmsTermsAccepted : (bool?)null,
        });
    }

    /// <summary>Makes a validation code and "sends" it by SMS (to the chosen cell number) or e-mail.</summary>
    static IResult SendCode(State s, JsonObject b)
    {
        var (patient, record) = s.Person(b.Guid("PersonID"), b.Guid("DataExchangeIdentifier"));
        if (record == null) return AdvFail("Record Not Found", "We could not find your pharmacy record.");
        var recent = s.Codes.Count(c => c.PersonID == record.PioneerPersonID && c.Created > DateTimeOffset.UtcNow.AddHours(-1));
        if (recent >= s.Config.MaxCodesPerHour)
            return AdvFail("Too Many Codes", "Too many codes were sent. Please wait before asking for another one.", s.Config.WaitTimeSeconds);
        string channel, to;
        if (b.Int("ContactPreference") == 2)
        {
            var account = s.AccountById(b.Guid("GlobalUserID")) ?? s.AccountByName(b.Str("Username")) ?? s.AccountForPatient(patient.NorveNexPatientID);
            (channel, to) = ("email", b.Str("EmailAddress") ?? account?.Email ?? patient.EmailAddress);
            if (string.IsNullOrEmpty(to)) return AdvFail("No Email Address", "There is no email address on file. Please choose a phone number.");
        }
        else
        {
            var phone = record.Phones.FirstOrDefault(p => p.PatientPhoneID == b.Guid("PatientPhoneID"))
                        ?? record.Phones.FirstOrDefault(p => string.Equals(p.Type, "Cell", StringComparison.OrdinalIgnoreCase));
            if (phone == null) return AdvFail("No Cell Phone", "Your pharmacy has no cell phone number on file for you. Please call the pharmacy to add one.");
            (channel, to) = ("sms", Web.Digits(phone.PhoneNumber));
        }
        foreach (var old in s.Codes.Where(c => c.PersonID == record.PioneerPersonID && !c.Validated)) old.Consumed = true;
        var code = new Code
        {
            PersonID = record.PioneerPersonID, Dei = record.DataExchangeIdentifier, Channel = channel, To = to, Value = s.NewCode(),
            Created = DateTimeOffset.UtcNow, Expires = DateTimeOffset.UtcNow.AddMinutes(s.Config.CodeLifetimeMinutes),
        };
        s.Codes.Add(code);
        s.Send(channel, to, "code", code.Value);
        return Adv(Success);
    }
}
