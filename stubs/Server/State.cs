// Stand-in for the app's back end: its state in memory (seeded pharmacies and patients, then accounts, sessions, codes, refills, messages, devices).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace NorveNex.Server;

// ---- Seed shapes (seed.json) ----

public class Seed
{
    public Config Config { get; set; }
    public List<LegalDoc> LegalDocuments { get; set; } = new();
    public List<Pharmacy> Pharmacies { get; set; } = new();
    public List<Patient> Patients { get; set; } = new();
    public List<LegacyAccount> LegacyAccounts { get; set; } = new();
}

public class Config
{
    public int TokenLifetimeMinutes { get; set; } = 720;
    public int RefreshTokenLifetimeDays { get; set; } = 30;
    public int CodeLifetimeMinutes { get; set; } = 15;
    public int MaxCodeAttempts { get; set; } = 5;
    public int MaxCodesPerHour { get; set; } = 5;
    public int WaitTimeSeconds { get; set; } = 60;
    public int XMostRecentMessages { get; set; } = 50;
    public int FirstRefillTrackingNumber { get; set; } = 1001;
    public JsonObject ServiceStatus { get; set; }
    public JsonObject LatestVersionInfo { get; set; }
    public JsonObject Registration { get; set; }
    public JsonObject SmsTerms { get; set; }
    public JsonArray SecurityQuestions { get; set; }
    public JsonArray PickupTimeOptions { get; set; }
}

public class LegalDoc
{
    public int Type { get; set; }
    public int ID { get; set; }
    public bool UserAcceptanceRequired { get; set; }
    public string Content { get; set; }
}

public class Pharmacy
{
    public Guid DataExchangeIdentifier { get; set; }
    public Guid AuthenticationLocationID { get; set; }
    public string Name { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string StateName { get; set; }
    public string ZIP { get; set; }
    public string ZIPPlus4 { get; set; }
    /// <summary>Where the pharmacy is, for the phone's maps service (/maps/geocode).</summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string Phone { get; set; }
    public string PhoneExtension { get; set; }
    public string SmsPhone { get; set; }
    public string Email { get; set; }
    public string WebsiteAddress { get; set; }
    public string NCPDP { get; set; }
    public string NPI { get; set; }
    public string CompanyID { get; set; }
    public ZoneSeed TimeZone { get; set; }
    public JsonObject Options { get; set; }
    public JsonObject Features { get; set; }
    public List<DayHours> WeeklyHours { get; set; } = new();
    public List<DayHours> HoursExceptions { get; set; } = new();
    public ImageSeed Image { get; set; }
    public List<Staff> Staff { get; set; } = new();
    public JsonArray RefillDisclaimers { get; set; }

    public IEnumerable<int> Conveyances => Options?.Strs("AvailableConveyanceOptionsEnum").Select(int.Parse) ?? new[] { 1 };
}

public class ZoneSeed { public string Id { get; set; } public string Name { get; set; } public string Abbreviation { get; set; } public int UtcOffset { get; set; } }

/// <summary>Weekly hours (Day 0 = Sunday) or an exception (Date "MM-dd", every year); null Open = closed.</summary>
public class DayHours { public int Day { get; set; } public string Date { get; set; } public string Description { get; set; } public string Open { get; set; } public string Close { get; set; } }

public class ImageSeed { public int ImageID { get; set; } public string Png { get; set; } }

public class Staff
{
    public Guid EmployeeID { get; set; }
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string Suffix { get; set; }
    public string EmployeeType { get; set; }
    public string Photo { get; set; }
    public string DisplayName => string.Join(" ", new[] { Salutation, FirstName, LastName }.Where(s => !string.IsNullOrEmpty(s))) + (string.IsNullOrEmpty(Suffix) ? "" : ", " + Suffix);
}

public class Patient
{
    public Guid NorveNexPatientID { get; set; }
    /// <summary>The family group this patient is in (its owner's NorveNexPatientID); null = in none.</summary>
    public Guid? GroupOwnerID { get; set; }
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string Suffix { get; set; }
    public string PreferredName { get; set; }
    public DateTime BornOn { get; set; }
    public string Gender { get; set; }
    public string EmailAddress { get; set; }
    /// <summary>This person's records in the pharmacies' systems (one per pharmacy).</summary>
    public List<PersonRecord> Records { get; set; } = new();
    public List<JsonObject> Prescriptions { get; set; } = new();
    public List<JsonObject> Allergies { get; set; } = new();
    public List<JsonObject> Insurance { get; set; } = new();
    public List<JsonObject> Vaccines { get; set; } = new();
    public List<JsonObject> CareTeam { get; set; } = new();
    /// <summary>Pharmacies (DEIs) through which the patient is linked to an account.</summary>
    public List<Guid> Linked { get; set; } = new();

    public string DisplayName => $"{FirstName} {LastName}";
    public int Age => (int)((DateTime.Today - BornOn).TotalDays / 365.2425);
    public PersonRecord RecordAt(Guid dei) => Records.FirstOrDefault(r => r.DataExchangeIdentifier == dei);
}

public class PersonRecord
{
    public Guid DataExchangeIdentifier { get; set; }
    public Guid PioneerPersonID { get; set; }
    public List<PhoneSeed> Phones { get; set; } = new();
    public JsonObject Address { get; set; }
    public bool SmsTermsAccepted { get; set; }
}

public class PhoneSeed { public Guid PatientPhoneID { get; set; } public string PhoneNumber { get; set; } public string Type { get; set; } }

/// <summary>An account of the previous app: sign-in answers 136 (to be upgraded) until an account is created from it.</summary>
public class LegacyAccount
{
    public Guid GlobalUserID { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public Guid PersonID { get; set; }
    public Guid DataExchangeIdentifier { get; set; }
    public string Email { get; set; }
    public string SmsPhone { get; set; }
    /// <summary>The security token the previous app left on its phone.</summary>
    public string SecurityToken { get; set; }
    public bool Upgraded { get; set; }
}

// ---- Runtime records ----

public class Account
{
    public Guid GlobalUserID { get; set; } = System.Guid.NewGuid();
    public string Username { get; set; }
    public byte[] Salt { get; set; }
    public byte[] PasswordHash { get; set; }
    public string Email { get; set; }
    public bool EmailValidated { get; set; } = true;
    public string EmailToken { get; set; }
    public string SmsPhone { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Guid NorveNexPatientID { get; set; }
    public Guid PrimaryDei { get; set; }
    public Guid PrimaryPersonID { get; set; }
    public int AcceptedTermsID { get; set; }
    public int AcceptedSmsTermsID { get; set; }
    public DateTimeOffset? TermsAgreedOn { get; set; }
    public DateTimeOffset? LastLoginOn { get; set; }
    public bool LorririaMapped { get; set; }
}

public class Session { public string Sid; public Guid AccountId; public string RefreshToken; public DateTimeOffset RefreshExpires; public DateTimeOffset Created; }

public class Code
{
    public Guid PersonID; public Guid Dei; public string Channel; public string To; public string Value;
    public DateTimeOffset Created; public DateTimeOffset Expires; public int Attempts; public bool Validated; public bool Consumed;
}

public class Refill
{
    public int Number; public Guid PatientID; public Guid Dei; public string RxId; public int RxNumber; public int Conveyance; public int PickupOption;
    public DateTime? PickupLaterDate; public string Comments; public string DeviceID; public string Status = "In Progress"; public DateTimeOffset SubmittedOn;
}

public class StoredMessage { public Guid MessageID; public Guid Dei; public string AboutPersonID; public DateTimeOffset ReceivedOnServer; public JsonObject Json; }

public record Sent(string Channel, string To, string Kind, string Value, DateTimeOffset At);

public sealed class State
{
    public Seed Seed { get; }
    public Config Config => Seed.Config;
    public List<Account> Accounts { get; } = new();
    public Dictionary<string, Session> Sessions { get; } = new();
    public List<Code> Codes { get; } = new();
    public List<Refill> Refills { get; } = new();
    public List<StoredMessage> Messages { get; } = new();
    public Dictionary<Guid, JsonObject> Attachments { get; } = new();
    public Dictionary<string, Guid> MessageUsers { get; } = new();
    public Dictionary<string, JsonObject> Devices { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, JsonObject> LorririaDevices { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<JsonObject> AuditEvents { get; } = new();
    public Dictionary<string, (Guid AccountId, DateTimeOffset Expires)> ResetTokens { get; } = new();
    public Dictionary<string, JsonObject> AuthCodes { get; } = new();
    public List<Sent> Outbox { get; } = new();
    readonly RSA key = RSA.Create(2048);
    public string KeyId { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    public State(Seed seed)
    {
        Seed = seed;
    }

    public static State Load(string path) => new State(Web.Read<Seed>(File.ReadAllText(path)));

    // ---- Look-ups ----

    public Pharmacy Pharmacy(Guid? dei) => Seed.Pharmacies.FirstOrDefault(p => p.DataExchangeIdentifier == dei);
    public Patient Patient(Guid? id) => Seed.Patients.FirstOrDefault(p => p.NorveNexPatientID == id);
    public (Patient Patient, PersonRecord Record) Person(Guid? personId, Guid? dei = null)
    {
        foreach (var p in Seed.Patients)
            foreach (var r in p.Records)
                if (r.PioneerPersonID == personId && (dei == null || r.DataExchangeIdentifier == dei)) return (p, r);
        return (null, null);
    }
    public Account AccountById(Guid? id) => Accounts.FirstOrDefault(a => a.GlobalUserID == id);
    public Account AccountByName(string username) =>
        Accounts.FirstOrDefault(a => string.Equals(a.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Account AccountForPatient(Guid id) => Accounts.FirstOrDefault(a => a.NorveNexPatientID == id);
    public LegacyAccount Legacy(Func<LegacyAccount, bool> match) => Seed.LegacyAccounts.FirstOrDefault(l => !l.Upgraded && match(l));

    /// <summary>The account holder's family group: the owner first, then the members.</summary>
    public List<Patient> Group(Account a) =>
        Seed.Patients.Where(p => p.GroupOwnerID == a.NorveNexPatientID).OrderBy(p => p.NorveNexPatientID == a.NorveNexPatientID ? 0 : 1).ToList();

    /// <summary>Whether the account may see the conversation/profile of person <paramref name="personId"/> at <paramref name="dei"/>.</summary>
    public bool CanSee(Account a, Guid dei, string personId) =>
        Group(a).Any(p => p.Linked.Contains(dei) && p.RecordAt(dei)?.PioneerPersonID.ToString() == personId?.ToLowerInvariant());

    public JsonObject Rx(Patient p, string rxId) =>
        p?.Prescriptions.FirstOrDefault(r => string.Equals(r.Str("RxId"), rxId, StringComparison.OrdinalIgnoreCase));

    public Guid MessageUser(Guid dei, string recordId)
    {
        string key = $"{dei}|{recordId}".ToLowerInvariant();
        if (!MessageUsers.TryGetValue(key, out var id)) MessageUsers[key] = id = System.Guid.NewGuid();
        return id;
    }

    public LegalDoc Legal(int type) => Seed.LegalDocuments.Where(d => d.Type == type).OrderByDescending(d => d.ID).FirstOrDefault();
    public int TermsOfUseID => Legal(1)?.ID ?? 0;
    public int SmsTermsID => Config.SmsTerms.Int("SmsTermsID") ?? 0;

    // ---- What a real server would send by SMS or e-mail ----

    public void Send(string channel, string to, string kind, string value)
    {
        // Nothing is delivered: the value is only added to Outbox, where LastSent finds it by
        // address or by the address's digits, and printed to the console, whereas a real server
        // would send it by SMS or e-mail.
        var sent = new Sent(channel, to, kind, value, DateTimeOffset.UtcNow);
        Outbox.Add(sent);
        Console.WriteLine($"[{channel}] to {to}: {kind} {value}");
    }

    /// <summary>The last value (code, username, link or token) sent to a phone number or e-mail address.</summary>
    public string LastSent(string destination, string kind = null) =>
        Outbox.LastOrDefault(s => (s.To == destination || s.To == Web.Digits(destination) && s.To.Length > 0) && (kind == null || s.Kind == kind))?.Value;

    public string NewCode()
    {
        string alphabet = Config.Registration.Str("RegistrationCodeAlphabet") ?? "0123456789";
        int length = Config.Registration.Int("ValidationCodeLength") ?? 6;
        return new string(Enumerable.Range(0, length).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());
    }

    public static string Token(int bytes = 24) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    // ---- Passwords ----

    public static void SetPassword(Account a, string password)
    {
        a.Salt = RandomNumberGenerator.GetBytes(16);
        a.PasswordHash = Rfc2898DeriveBytes.Pbkdf2(password, a.Salt, 10000, HashAlgorithmName.SHA256, 32);
    }

    public static bool CheckPassword(Account a, string password) =>
        password != null && a.PasswordHash != null &&
        CryptographicOperations.FixedTimeEquals(a.PasswordHash, Rfc2898DeriveBytes.Pbkdf2(password, a.Salt, 10000, HashAlgorithmName.SHA256, 32));

    /// <summary>Checks a value against a rule of the registration settings; returns the user message of the first failure.</summary>
    public string BreaksRule(string ruleName, string value, string fieldName)
    {
        var rule = Config.Registration.Obj(ruleName);
        if (rule == null) return null;
        if (string.IsNullOrWhiteSpace(value)) return rule.Bool("IsRequired") == true ? $"{fieldName} is required." : null;
        if (rule.Int("MinimumLength") is int min && value.Length < min) return $"{fieldName} must be at least {min} characters.";
        if (rule.Int("MaximumLength") is int max && value.Length > max) return $"{fieldName} must be at most {max} characters.";
        foreach (var v in rule.Objs("Validations"))
            if (!System.Text.RegularExpressions.Regex.IsMatch(value, v.Str("Regex") ?? ""))
                return v.Str("UserMessage") ?? v.Str("ErrorMessage") ?? $"{fieldName} is invalid.";
        return null;
    }

    public string BreaksPasswordRules(string password, string username)
    {
        string broken = BreaksRule("PasswordValidationRule", password, "Password");
        if (broken != null) return broken;
        int containRule = Config.Registration.Int("PasswordCannotContainUsername") ?? 1;
        if (!string.IsNullOrEmpty(username) && containRule != 1 &&
            password.Contains(username, containRule == 2 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            return "Your password may not contain your username.";
        return null;
    }

    // ---- Sessions as signed JWTs (RS256, key made at start) ----

    public string Issuer { get; set; } = "http://127.0.0.1/keycloak";

    public Session NewSession(Account a)
    {
        var s = new Session
        {
            Sid = System.Guid.NewGuid().ToString(), AccountId = a.GlobalUserID, RefreshToken = Token(),
            Created = DateTimeOffset.UtcNow, RefreshExpires = DateTimeOffset.UtcNow.AddDays(Config.RefreshTokenLifetimeDays),
        };
        Sessions[s.Sid] = s;
        return s;
    }

    public void EndSessions(Guid accountId)
    {
        foreach (var sid in Sessions.Values.Where(s => s.AccountId == accountId).Select(s => s.Sid).ToList()) Sessions.Remove(sid);
    }

    public string AccessToken(Account a, Session s, string audience = "patient-app")
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var claims = new JsonObject
        {
            ["iss"] = Issuer, ["sub"] = a.GlobalUserID.ToString(), ["aud"] = audience, ["azp"] = "patient-app", ["typ"] = "Bearer",
            ["iat"] = now, ["exp"] = now + Config.TokenLifetimeMinutes * 60L, ["jti"] = System.Guid.NewGuid().ToString(),
            ["sid"] = s.Sid, ["preferred_username"] = a.Username, ["email"] = a.Email, ["email_verified"] = a.EmailValidated,
            ["given_name"] = a.FirstName, ["family_name"] = a.LastName, ["name"] = $"{a.FirstName} {a.LastName}".Trim(),
            ["norvenex_patient_id"] = a.NorveNexPatientID.ToString(),
        };
        return Sign(claims);
    }

    public string Sign(JsonObject claims)
    {
        string header = B64(Encoding.UTF8.GetBytes(new JsonObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = KeyId }.ToJsonString()));
        string payload = B64(Encoding.UTF8.GetBytes(claims.ToJsonString()));
        byte[] signature = key.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return header + "." + payload + "." + B64(signature);
    }

    /// <summary>The claims of a token this server signed that has not expired, else null.</summary>
    public JsonObject Verify(string jwt)
    {
        var parts = jwt?.Split('.');
        if (parts == null || parts.Length != 3) return null;
        try
        {
            if (!key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Unb64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
            var claims = Web.Parse(Encoding.UTF8.GetString(Unb64(parts[1])));
            return long.TryParse(claims.Str("exp"), out long exp) && exp > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>The signed-in account of a request: a bearer token (Authorization) or the messaging token (evvorio-SecurityToken).</summary>
    public Account Caller(HttpRequest r)
    {
        foreach (string raw in new[] { r.Header("Authorization"), r.Header("evvorio-SecurityToken") })
        {
            string token = raw?.Split(' ').Last();
            var claims = Verify(token);
            if (claims != null && Sessions.ContainsKey(claims.Str("sid") ?? "")) return AccountById(claims.Guid("sub"));
        }
        return null;
    }

    public JsonObject Jwks()
    {
        var p = key.ExportParameters(false);
        return new JsonObject
        {
            ["keys"] = new JsonArray(new JsonObject
            {
                ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = KeyId, ["n"] = B64(p.Modulus), ["e"] = B64(p.Exponent),
            }),
        };
    }

    public static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] Unb64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }

    // ---- Pharmacy hours, in the pharmacy's own time zone ----

    public static TimeZoneInfo Zone(Pharmacy ph)
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById(ph.TimeZone?.Id ?? "UTC"); }
        catch (Exception) { return TimeZoneInfo.CreateCustomTimeZone("seed", TimeSpan.FromHours(ph.TimeZone?.UtcOffset ?? 0), "seed", "seed"); }
    }

    public static DateTime LocalNow(Pharmacy ph) => TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, Zone(ph)).DateTime;

    public static int OffsetHours(Pharmacy ph) => (int)Zone(ph).GetUtcOffset(DateTimeOffset.UtcNow).TotalHours;

    static TimeSpan? Time(string hhmm) => TimeSpan.TryParse(hhmm, out var t) ? t : null;

    public static DayHours Exception(Pharmacy ph, DateTime date) =>
        ph.HoursExceptions.FirstOrDefault(e => e.Date == date.ToString("MM-dd"));

    /// <summary>Opening and closing time on a date (exceptions first), or null when closed all day.</summary>
    public static (TimeSpan Open, TimeSpan Close)? HoursOn(Pharmacy ph, DateTime date)
    {
        var h = Exception(ph, date) ?? ph.WeeklyHours.FirstOrDefault(w => w.Day == (int)date.DayOfWeek);
        return h != null && Time(h.Open) is TimeSpan o && Time(h.Close) is TimeSpan c ? (o, c) : null;
    }

    public static string Clock(TimeSpan t) => DateTime.Today.Add(t).ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The next moment (local) at which the pharmacy is open, searching two weeks ahead.</summary>
    public static DateTime? NextOpen(Pharmacy ph)
    {
        var now = LocalNow(ph);
        for (int d = 0; d < 14; d++)
        {
            var day = now.Date.AddDays(d);
            if (HoursOn(ph, day) is { } h && day.Add(h.Close) > now) return day.Add(h.Open) > now ? day.Add(h.Open) : now;
        }
        return null;
    }

    /// <summary>Display lines of the weekly hours, consecutive days with the same hours joined: ("Mon - Fri", "8:00 AM - 8:00 PM").</summary>
    public static List<(string Days, string Hours)> HoursLines(Pharmacy ph)
    {
        var lines = new List<(string, string)>();
        string[] names = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        int[] order = { 1, 2, 3, 4, 5, 6, 0 };
        string Text(int day)
        {
            var w = ph.WeeklyHours.FirstOrDefault(x => x.Day == day);
            return w != null && Time(w.Open) is TimeSpan o && Time(w.Close) is TimeSpan c ? $"{Clock(o)} - {Clock(c)}" : "Closed";
        }
        for (int i = 0; i < order.Length;)
        {
            int j = i;
            while (j + 1 < order.Length && Text(order[j + 1]) == Text(order[i])) j++;
            lines.Add((i == j ? names[order[i]] : $"{names[order[i]]} - {names[order[j]]}", Text(order[i])));
            i = j + 1;
        }
        return lines;
    }

    /// <summary>"Open", "Closing_Soon" (within the hour) or "Closed", with a header line for the app's banner.</summary>
    public static (string State, string Header) Status(Pharmacy ph)
    {
        var now = LocalNow(ph);
        if (HoursOn(ph, now.Date) is { } h && now.TimeOfDay >= h.Open && now.TimeOfDay < h.Close)
            return h.Close - now.TimeOfDay <= TimeSpan.FromHours(1)
                ? ("Closing_Soon", $"Closing soon, at {Clock(h.Close)}")
                : ("Open", $"Open until {Clock(h.Close)}");
        var next = NextOpen(ph);
        return ("Closed", next == null ? "Closed" : $"Closed, opens {next.Value.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture)} {Clock(next.Value.TimeOfDay)}");
    }
}
