// Stand-in for the app's back end: patients, family group, profile, medications, refills and pharmacies (under /services).
using System.Text.Json.Nodes;

namespace NorveNex.Server;

/// <summary>
/// Serves patient, family-group, medication, refill and pharmacy requests by registering HTTP
/// handlers on a route group; Map and MapGeocoder each do the registering for their own routes.
/// Most handlers identify the caller with s.Caller and reach patients only through that account's
/// group, via Member or s.Group, and they list only prescriptions and profile items from pharmacies
/// the patient is linked to. Handlers share the one State, changing patients' GroupOwnerID and
/// Linked sets, prescriptions' PatientInactive flags and the Refills list in place. A refill is
/// accepted only when Refillable allows it, and it gets a number one above the highest so far, or
/// the configured first number when the list is empty.
/// </summary>
public static class CareRoutes
{
    /// <summary>The patient, when the signed-in account's family group holds it (and the group owner in the URL is the account's).</summary>
    static Patient Member(State s, Account a, string groupOwnerId, string patientId)
    {
        if (a == null || (groupOwnerId != null && !string.Equals(groupOwnerId, a.NorveNexPatientID.ToString(), StringComparison.OrdinalIgnoreCase))) return null;
        return Guid.TryParse(patientId, out var id) ? s.Group(a).FirstOrDefault(p => p.NorveNexPatientID == id) : null;
    }

    /// <summary>Profile items of the pharmacies the patient is linked through, each with the person id it has there.</summary>
    static List<JsonObject> Items(Patient p, List<JsonObject> items, params string[] keep) =>
        items.Where(i => i.Guid("DataExchangeIdentifier") is Guid dei && p.Linked.Contains(dei)).Select(i =>
        {
            var o = new JsonObject();
            foreach (var k in keep) if (i.TryGetPropertyValue(k, out var v) && v != null) o[k] = v.DeepClone();
            o["PioneerPersonID"] = p.RecordAt(i.Guid("DataExchangeIdentifier").Value)?.PioneerPersonID.ToString();
            return o;
        }).ToList();

    static readonly string[] MedicationFields =
    {
        "RxId", "RxNumber", "Discontinued", "DispensedItemName", "PrescribedItemName", "PickupTimeMinutes", "DispensedNDC", "RefillsRemaining",
        "PrescribedNDC", "RequestStatus", "Status", "Expiration", "NDC", "Directions", "ItemImprintDescription", "ItemImprintSide1", "ItemImprintSide2",
        "RequiresRenewal", "SecondaryNameLabel", "MedsOnCueURL", "SubTitle", "DaysSupply", "LastSoldOn",
    };

    public static Refill InProgress(State s, string rxId) =>
        s.Refills.LastOrDefault(f => string.Equals(f.RxId, rxId, StringComparison.OrdinalIgnoreCase) && f.Status == "In Progress");

    /// <summary>Whether a refill may be asked for now, and if not, why.</summary>
    public static (bool Can, string Why) Refillable(State s, JsonObject rx)
    {
        if (rx.Bool("Discontinued") == true) return (false, "This prescription has been discontinued.");
        if (DateTime.TryParse(rx.Str("Expiration"), out var expires) && expires.Date < DateTime.Today) return (false, "This prescription has expired.");
        if (InProgress(s, rx.Str("RxId")) != null) return (false, "A refill of this prescription is already in progress.");
        if (rx.Bool("RequiresRenewal") == true || (rx.Int("RefillsRemaining") ?? 0) <= 0)
            return (false, "No refills remain. Your pharmacy can ask your prescriber for a renewal.");
        return (true, null);
    }

    static JsonObject Medication(State s, Patient p, JsonObject rx)
    {
        var m = new JsonObject();
        foreach (var k in MedicationFields) if (rx.TryGetPropertyValue(k, out var v) && v != null) m[k] = v.DeepClone();
        var dei = rx.Guid("DataExchangeIdentifier").Value;
        string person = p.RecordAt(dei)?.PioneerPersonID.ToString();
        m["PioneerPersonID"] = person;
        m["PersonID"] = person;
        m["PatientName"] = p.DisplayName;
        m["ImageID"] = rx.Str("NDC");
        m["DynamicTypeID"] = false;
        m["RefillRequestAllowed"] = Refillable(s, rx).Can;
        if (InProgress(s, rx.Str("RxId")) is Refill f) m["RefillRequestSortOrder"] = f.Number;
        if (rx.Date("LastSoldOn") is DateTimeOffset sold && rx.Int("DaysSupply") is int days) m["DaysSupplyEndsOn"] = sold.AddDays(days);
        m["ListItems"] = new JsonArray(rx.Objs("ListItems").Select(i => (JsonNode)new JsonObject
        {
            ["Title"] = i.Str("Title"), ["Data"] = i.Str("Data"), ["RxID"] = rx.Str("RxId"),
        }).ToArray());
        return m;
    }

    /// <summary>The refill list entries (RefillPrescriptionInfo) of the account's patients, optionally one pharmacy and/or patient.</summary>
    public static List<JsonObject> RefillInfos(State s, Account a, Guid? dei, Guid? patientId, bool inProgressOnly = false)
    {
        var list = new List<JsonObject>();
        foreach (var p in s.Group(a).Where(p => patientId == null || p.NorveNexPatientID == patientId))
            foreach (var rx in p.Prescriptions.Where(x => x.Guid("DataExchangeIdentifier") is Guid d && p.Linked.Contains(d) && (dei == null || d == dei)))
            {
                var refill = InProgress(s, rx.Str("RxId"));
                if (inProgressOnly && refill == null) continue;
                var ph = s.Pharmacy(rx.Guid("DataExchangeIdentifier"));
                var (can, why) = Refillable(s, rx);
                var m = Medication(s, p, rx);
                m["RxID"] = rx.Str("RxId");
                m["PatientPersonID"] = m["PioneerPersonID"]?.DeepClone();
                m["NorveNexPatientID"] = p.NorveNexPatientID.ToString();
                m["DataExchangeIdentifier"] = ph.DataExchangeIdentifier.ToString();
                m["PharmacyName"] = ph.Name;
                m["PatientFirstName"] = p.FirstName;
                m["PatientLastName"] = p.LastName;
                m["PatientStatus"] = rx.Bool("PatientInactive") == true ? 0 : 1;
                m["IsSystemActive"] = rx.Bool("Discontinued") != true;
                m["CanRequestRefill"] = can;
                m["UnAvailableMessage"] = why;
                m["RefillRequestStatus"] = refill?.Status;
                m["DataExchangeLastUpdatedOn"] = refill?.SubmittedOn ?? DateTimeOffset.UtcNow;
                list.Add(m);
            }
        return list;
    }

    /// <summary>The app's LocationResponse of a pharmacy as seen for one patient.</summary>
    public static object LocationJson(State s, Pharmacy ph, Patient p, Account a)
    {
        int offset = State.OffsetHours(ph);
        return new
        {
            DataExchangeIdentifier = ph.DataExchangeIdentifier.ToString(), AuthenticationLocationID = ph.AuthenticationLocationID.ToString(),
            PatientPersonID = p?.RecordAt(ph.DataExchangeIdentifier)?.PioneerPersonID.ToString(), NorveNexPatientId = p?.NorveNexPatientID,
            ph.Name, ph.AddressLine1, ph.AddressLine2, ph.City, ph.State, ph.ZIP, ph.ZIPPlus4,
            // The app reads the extension out of Phone ("number x extension").
            Phone = string.IsNullOrEmpty(ph.PhoneExtension) ? ph.Phone : ph.Phone + " x" + ph.PhoneExtension, ph.PhoneExtension, ph.Email, ph.SmsPhone, ph.WebsiteAddress,
            TimeZone = new { TimeZoneID = 1, TimeZoneName = ph.TimeZone?.Name, UtcOffset = offset, QuariDorOffset = offset, ph.TimeZone?.Abbreviation, ID = 1, Label = ph.TimeZone?.Name, SortOrder = 1 },
            RespectDST = true,
            Hours = State.HoursLines(ph).Select(l => new { DaysApplicable = l.Days, HoursForDays = l.Hours }).ToList(),
            Type = new { LocationTypeEnum = 1, ID = 1, Label = "Retail pharmacy", SortOrder = 1 },
            IsPrimary = a != null && a.PrimaryDei == ph.DataExchangeIdentifier,
            ph.Options, ph.Features,
            CentralOfficeLocationType = new { ID = 1, Label = "Store", SortOrder = 1 },
            ph.CompanyID, ph.NCPDP, ph.NPI, FillPriorities = new object[0], LocationImageID = ph.Image?.ImageID, Key = ph.DataExchangeIdentifier.ToString(),
        };
    }

    /// <summary>The phone's maps service (Android's geocoder): an address resolves to the pharmacies whose street, city, state and ZIP it names.</summary>
    public static void MapGeocoder(RouteGroupBuilder g, State s) =>
        g.MapGet("/geocode", (HttpRequest r) => Web.Json(s.Seed.Pharmacies
            .Where(p => p.Latitude.HasValue && new[] { p.AddressLine1, p.City, p.State, p.ZIP }.All(part => (r.Query("address") ?? "").Contains(part ?? "", StringComparison.OrdinalIgnoreCase)))
            .Select(p => new { p.Latitude, p.Longitude }).ToList()));

    static IResult Denied() => Web.Text("This patient is not in your account.", 403);

    public static void Map(RouteGroupBuilder g, State s)
    {
        // ---- Family group ----

        g.MapPost("/Account/VerifyPatientByPrescription", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return AccountRoutes.ListFail(AccountRoutes.AuthenticationTokenInvalid, "Please sign in again.");
            Guid? dei = b.Guid("DEIdentifier");
            DateTime? born = b.Date("BirthDate")?.DateTime.Date;
            var found = (from p in s.Seed.Patients
                         where string.Equals(p.LastName, b.Str("LastName")?.Trim(), StringComparison.OrdinalIgnoreCase) && p.BornOn.Date == born
                         from rx in p.Prescriptions
                         where rx.Guid("DataExchangeIdentifier") == dei && rx.Int("RxNumber") == b.Int("RxNumber")
                         select p).FirstOrDefault();
            if (found == null)
                return AccountRoutes.ListFail(162, "We could not find a patient with that last name, date of birth and Rx number at this pharmacy.");
            var record = found.RecordAt(dei.Value);
            var owner = s.AccountForPatient(found.NorveNexPatientID);
            return AccountRoutes.ListOk(new
            {
                GlobalUserID = owner?.GlobalUserID.ToString(), Username = owner?.Username, EmailAddress = found.EmailAddress,
                DataExchangeIdentifier = dei.ToString(), AuthenticationLocationID = s.Pharmacy(dei).AuthenticationLocationID.ToString(),
                PersonID = record.PioneerPersonID.ToString(), FirstName = found.FirstName, NorveNexPatientID = found.NorveNexPatientID.ToString(),
                NewGlobalID = false, IsUsernameValid = owner != null, IsUsernameAvailable = owner == null,
            });
        });

        g.MapPost("/Patient/group/Owner/{owner}", async (HttpRequest r, string owner) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null || !string.Equals(owner, a.NorveNexPatientID.ToString(), StringComparison.OrdinalIgnoreCase))
                return AccountRoutes.ListFail(80, "You can only add patients to your own family group.");
            var (patient, record) = s.Person(b.Guid("PatientPersonId"), b.Guid("DataExchangeIdentifier"));
            if (patient == null || !string.Equals(patient.LastName, b.Str("LastName")?.Trim(), StringComparison.OrdinalIgnoreCase))
                return AccountRoutes.ListFail(AccountRoutes.PatientNotFound, "We could not find that patient at this pharmacy.");
            if (patient.GroupOwnerID == a.NorveNexPatientID && patient.Linked.Contains(record.DataExchangeIdentifier))
                return AccountRoutes.ListFail(139, $"{patient.FirstName} is already in your family group.");
            if (patient.GroupOwnerID != null && patient.GroupOwnerID != a.NorveNexPatientID && s.AccountForPatient(patient.GroupOwnerID.Value) != null)
                return AccountRoutes.ListFail(139, $"{patient.FirstName} is already part of another family group.");
            if (patient.GroupOwnerID != a.NorveNexPatientID) patient.Linked.Clear();
            patient.GroupOwnerID = a.NorveNexPatientID;
            patient.Linked.Add(record.DataExchangeIdentifier);
            return AccountRoutes.ListOk(new { PatientNorveNexID = patient.NorveNexPatientID.ToString() });
        });

        g.MapDelete("/patient/group/Owner/{owner}/Patient/{patientId}", (HttpRequest r, string owner, string patientId) =>
        {
            var a = s.Caller(r);
            var p = Member(s, a, owner, patientId);
            if (p == null) return AccountRoutes.ListFail(80, "That patient is not in your family group.");
            if (p.NorveNexPatientID == a.NorveNexPatientID) return AccountRoutes.ListFail(112, "You cannot remove yourself from your own family group.");
            p.GroupOwnerID = null;
            p.Linked.Clear();
            return AccountRoutes.ListOk(new { });
        });

        // ---- Profile ----

        g.MapGet("/Patients/{owner}/Allergies", (HttpRequest r, string owner) =>
            Member(s, s.Caller(r), owner, r.Query("norveNexPatientID")) is Patient p
                ? Web.Json(Items(p, p.Allergies, "Title", "Subtitle", "ID", "Type")) : Denied());

        g.MapGet("/Patients/{owner}/Insurance", (HttpRequest r, string owner) =>
            Member(s, s.Caller(r), owner, r.Query("norveNexPatientID")) is Patient p
                ? Web.Json(Items(p, p.Insurance, "title", "subTitle", "dynamicTypeID", "id")) : Denied());

        g.MapGet("/Patients/{owner}/Vaccines", (HttpRequest r, string owner) =>
            Member(s, s.Caller(r), owner, r.Query("norveNexPatientID")) is Patient p
                ? Web.Json(Items(p, p.Vaccines, "Name", "Source", "AdministeredOn", "NextDueOn")) : Denied());

        g.MapGet("/Provider/GetPrescribersPatient", (HttpRequest r) =>
            Member(s, s.Caller(r), r.Query("GroupOwnerID"), r.Query("NorveNexPatientID")) is Patient p
                ? Web.Json(Items(p, p.CareTeam, "Title", "PhoneNumber", "Extension")) : Denied());

        g.MapPost("/Patient/GetNorveNexPatientMedications", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            if (Member(s, s.Caller(r), b.Str("GroupOwnerID"), b.Str("NorveNexPatientID")) is not Patient p) return Denied();
            bool all = b.Bool("GetAllMeds") ?? true;
            return Web.Json(p.Prescriptions
                .Where(rx => rx.Guid("DataExchangeIdentifier") is Guid d && p.Linked.Contains(d) && (all || rx.Bool("Discontinued") != true))
                .Select(rx => Medication(s, p, rx)).ToList());
        });

        g.MapGet("/Patient/GetMedicationImage", (HttpRequest r) =>
        {
            string ndc = Web.Digits(r.Query("ndc"));
            var rx = s.Seed.Patients.SelectMany(p => p.Prescriptions).FirstOrDefault(x =>
                ndc.Length > 0 && (Web.Digits(x.Str("NDC")) == ndc || Web.Digits(x.Str("DispensedNDC")) == ndc) && x.Str("Image") != null);
            return rx == null ? Web.Text("No image for this NDC.", 404) : Web.Text("data:image/png;base64," + rx.Str("Image"));
        });

        // ---- Refills ----

        g.MapPost("/refill/{owner}/v1", async (HttpRequest r, string owner) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null || !string.Equals(owner, a.NorveNexPatientID.ToString(), StringComparison.OrdinalIgnoreCase)) return Web.Text("Please sign in again.", 401);
            var results = new List<object>();
            foreach (var req in b.Objs("Requests"))
            {
                var p = s.Group(a).FirstOrDefault(x => x.NorveNexPatientID == req.Guid("NorveNexPatientID"));
                var dei = req.Guid("DataExchangeIdentifier");
                var ph = s.Pharmacy(dei);
                var rx = s.Rx(p, req.Str("RequestIdentifier"));
                int conveyance = req.Int("ConveyanceType") ?? 1;
                string error =
                    p == null || ph == null || !p.Linked.Contains(dei.Value) ? "This patient is not linked to this pharmacy."
                    : rx == null || rx.Guid("DataExchangeIdentifier") != dei ? "This prescription was not found at this pharmacy."
                    : !ph.Conveyances.Contains(conveyance) ? $"{ph.Name} does not offer this way of getting your order."
                    : Refillable(s, rx).Why;
                int number = -1;
                if (error == null)
                {
                    number = s.Refills.Count == 0 ? s.Config.FirstRefillTrackingNumber : s.Refills.Max(f => f.Number) + 1;
                    s.Refills.Add(new Refill
                    {
                        Number = number, PatientID = p.NorveNexPatientID, Dei = dei.Value, RxId = rx.Str("RxId"), RxNumber = rx.Int("RxNumber") ?? 0,
                        Conveyance = conveyance, PickupOption = req.Int("UserPickupTimeOption") ?? 1, PickupLaterDate = req.Date("PickupLaterDate")?.DateTime,
                        Comments = req.Str("Comments"), DeviceID = b.Str("CreatedByDeviceID"), SubmittedOn = DateTimeOffset.UtcNow,
                    });
                }
                results.Add(new
                {
                    NorveNexPatientID = req.Guid("NorveNexPatientID") ?? Guid.Empty, DataExchangeIdentifier = dei ?? Guid.Empty,
                    RequestIdentifier = req.Str("RequestIdentifier"), ConveyanceType = conveyance, Number = number, ErrorMessage = error,
                });
            }
            return Web.Json(results);
        });

        g.MapGet("/refill/{dei}/prescriptions", (HttpRequest r, string dei) =>
        {
            var a = s.Caller(r);
            if (a == null) return AccountRoutes.Error("Please sign in again.", 1);
            if (!Guid.TryParse(dei, out var d) || s.Pharmacy(d) == null) return AccountRoutes.Error("Unknown pharmacy.", 12);
            Guid? patient = Guid.TryParse(r.Query("norveNexPatientID"), out var pid) ? pid : null;
            return Web.Json(new { Refills = RefillInfos(s, a, d, patient) });
        });

        g.MapPost("/refill/{dei}/status", async (HttpRequest r, string dei) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return AccountRoutes.Error("Please sign in again.", 1);
            bool active = b.Bool("Active") ?? true;
            var ids = b.Strs("RxIDs").ToHashSet(StringComparer.OrdinalIgnoreCase);
            int changed = 0;
            foreach (var p in s.Group(a))
                foreach (var rx in p.Prescriptions.Where(x => ids.Contains(x.Str("RxId") ?? "") && x.Guid("DataExchangeIdentifier") is Guid d && p.Linked.Contains(d)))
                {
                    rx["PatientInactive"] = !active;
                    changed++;
                }
            return changed == ids.Count ? Web.Json(new { Updated = changed }) : AccountRoutes.Error("Some prescriptions were not found.", 17);
        });

        g.MapGet("/refill/{dei}/conveyanceoptions", (HttpRequest r, string dei) =>
        {
            var a = s.Caller(r);
            if (a == null) return AccountRoutes.Error("Please sign in again.", 1);
            if (!Guid.TryParse(dei, out var d) || s.Pharmacy(d) is not Pharmacy ph) return AccountRoutes.Error("Unknown pharmacy.", 12);
            var ids = r.Query.Where(q => q.Key.StartsWith("norveNexPatientID", StringComparison.OrdinalIgnoreCase))
                .SelectMany(q => q.Value.SelectMany(v => (v ?? "").Split(','))).Select(v => Guid.TryParse(v, out var g2) ? g2 : Guid.Empty).ToHashSet();
            var patients = s.Group(a).Where(p => p.Linked.Contains(d) && (ids.Count == 0 || ids.Contains(p.NorveNexPatientID))).ToList();
            var now = State.LocalNow(ph);
            var today = State.HoursOn(ph, now.Date);
            var pickupTimes = (s.Config.PickupTimeOptions ?? new JsonArray()).OfType<JsonObject>()
                // "Later today" only while the pharmacy is open for at least two more hours today.
                .Where(o => o.Int("TimeOptionType") != 2 || today is { } h && now.TimeOfDay < h.Close - TimeSpan.FromHours(2)).ToList();
            var closed = Enumerable.Range(0, 31).Select(i => now.Date.AddDays(i)).Where(day => State.HoursOn(ph, day) == null).Select(day => day.ToString("yyyy-MM-dd")).ToList();
            return Web.Json(new
            {
                ConveyanceOptions = ph.Conveyances.ToList(), PickupTimeOptions = pickupTimes,
                Patients = patients.Select(p =>
                {
                    var rec = p.RecordAt(d);
                    return new
                    {
                        NorveNexPatientID = p.NorveNexPatientID.ToString(), PatientAddress = rec.Address, DeliveryAddress = rec.Address, MailingAddress = rec.Address,
                        PatientPhone = rec.Phones.FirstOrDefault()?.PhoneNumber, DataExchangeIdentifier = d.ToString(),
                    };
                }).ToList(),
                RefillDisclaimers = (ph.RefillDisclaimers ?? new JsonArray()).OfType<JsonObject>().Select(x =>
                {
                    var c = (JsonObject)x.DeepClone();
                    c["DataExchangeIdentifier"] = d.ToString();
                    return c;
                }).ToList(),
                Location = LocationJson(s, ph, patients.FirstOrDefault(), a),
                LocationCalendar = new
                {
                    NextOpen = State.NextOpen(ph)?.ToString("yyyy-MM-ddTHH:mm:ss"), MinDate = now.Date.ToString("yyyy-MM-dd"),
                    MaxDate = now.Date.AddDays(30).ToString("yyyy-MM-dd"), Closed = closed,
                },
                IsPickupAvailable = ph.Conveyances.Contains(1), IsDeliveryAvailable = ph.Conveyances.Contains(2), IsMailAvailable = ph.Conveyances.Contains(3),
            });
        });

        // ---- Pharmacies ----

        g.MapGet("/Patient/GetPatientPharmacies", (HttpRequest r) =>
        {
            var a = s.Caller(r);
            if (Member(s, a, r.Query("groupOwnerID"), r.Query("norveNexPatientId")) is not Patient p) return Denied();
            return Web.Json(p.Linked.Select(d => LocationJson(s, s.Pharmacy(d), p, a)).ToList());
        });

        g.MapPost("/Patient/{patientId}/Location", async (HttpRequest r, string patientId) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (Member(s, a, null, patientId) is not Patient p) return Denied();
            var (owner, record) = s.Person(b.Guid("GardaDorPersonID"), b.Guid("DataExchangeIdentifier"));
            if (record == null) return Web.Text("We could not find that patient at this pharmacy.", 404);
            if (owner != p) return Web.Text("That pharmacy record belongs to another patient.", 409);
            if (p.Linked.Contains(record.DataExchangeIdentifier)) return Web.Text($"{p.FirstName} is already linked to this pharmacy.", 409);
            p.Linked.Add(record.DataExchangeIdentifier);
            var ph = s.Pharmacy(record.DataExchangeIdentifier);
            return Web.Json(new[]
            {
                new { PatientPersonID = record.PioneerPersonID.ToString(), DataExchangeIdentifier = ph.DataExchangeIdentifier.ToString(), AuthenticationLocationID = ph.AuthenticationLocationID.ToString() },
            });
        });

        g.MapPost("/Patient/RemovePatientLocation", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            var (p, record) = s.Person(b.Guid("GardaDorPersonID"), b.Guid("DataExchangeIdentifier"));
            if (a == null || p == null || p.GroupOwnerID != a.NorveNexPatientID || !p.Linked.Contains(record.DataExchangeIdentifier))
                return Web.Text("That patient is not linked to this pharmacy in your account.", 404);
            if (p.NorveNexPatientID == a.NorveNexPatientID && record.DataExchangeIdentifier == a.PrimaryDei)
                return Web.Text("You cannot remove your primary pharmacy.", 409);
            p.Linked.Remove(record.DataExchangeIdentifier);
            return Web.Text("Removed");
        });

        g.MapGet("/pharmacy/{dei}/hours/v2", (string dei) =>
        {
            if (!Guid.TryParse(dei, out var d) || s.Pharmacy(d) is not Pharmacy ph) return AccountRoutes.Error("Unknown pharmacy.", 12);
            var offset = TimeSpan.FromHours(State.OffsetHours(ph));
            var now = State.LocalNow(ph);
            var changed = new DateTimeOffset(DateTimeOffset.UtcNow.Date, TimeSpan.Zero);
            DateTimeOffset? At(DateTime day, string hhmm) => TimeSpan.TryParse(hhmm, out var t) ? new DateTimeOffset(day.Date.Add(t), offset) : null;
            return Web.Json(new
            {
                DataExchangeIdentifier = d,
                OffsetFromUTC = State.OffsetHours(ph),
                Daily = ph.WeeklyHours.Select(w =>
                {
                    var day = now.Date.AddDays(w.Day - (int)now.DayOfWeek);
                    return new { DataExchangeIdentifier = dei, HoursID = $"{d:N}-{w.Day}", Day = w.Day, BeginTime = At(day, w.Open), EndTime = At(day, w.Close), ChangedOnUTC = changed };
                }).ToList(),
                Exceptions = ph.HoursExceptions.Select(e =>
                {
                    var date = DateTime.ParseExact($"{now.Year}-{e.Date}", "yyyy-MM-dd", null);
                    if (date < now.Date) date = date.AddYears(1);
                    return new
                    {
                        DataExchangeIdentifier = dei, HoursID = $"{d:N}-{e.Date}", ExceptionOn = new DateTimeOffset(date, offset), e.Description,
                        Day = (int)date.DayOfWeek, BeginTime = At(date, e.Open), EndTime = At(date, e.Close), ChangedOnUTC = changed,
                    };
                }).OrderBy(e => e.ExceptionOn).ToList(),
            });
        });

        g.MapGet("/pharmacy/{dei}/status", (string dei) =>
        {
            if (!Guid.TryParse(dei, out var d) || s.Pharmacy(d) is not Pharmacy ph) return Web.Text("Unknown pharmacy.", 404);
            var (state, header) = State.Status(ph);
            return Web.Json(new { TemporarilyClosed = false, Header = header, CurrentState = state });
        });

        g.MapGet("/image/Location/{dei}", (HttpContext c, string dei) =>
        {
            if (!Guid.TryParse(dei, out var d) || s.Pharmacy(d)?.Image is not ImageSeed image) return Web.Text("No image.", 404);
            c.Response.Headers["imageid"] = image.ImageID.ToString();
            return Results.Bytes(Convert.FromBase64String(image.Png), "image/png");
        });

        g.MapGet("/Locations/States", () => Web.Json(s.Seed.Pharmacies.GroupBy(p => p.State).OrderBy(x => x.First().StateName)
            .Select(x => new { State = x.First().StateName, StateCode = x.Key }).ToList()));

        g.MapGet("/Locations/States/{code}/Cities", (string code) => Web.Json(s.Seed.Pharmacies
            .Where(p => string.Equals(p.State, code, StringComparison.OrdinalIgnoreCase)).Select(p => p.City).Distinct().OrderBy(c => c).ToList()));

        g.MapGet("/Locations", (HttpRequest r) => Web.Json(s.Seed.Pharmacies
            .Where(p => string.Equals(p.State, r.Query("stateCode"), StringComparison.OrdinalIgnoreCase) && string.Equals(p.City, r.Query("city"), StringComparison.OrdinalIgnoreCase))
            .Select(p => new
            {
                LocationName = p.Name, DataExchangeIdentifier = p.DataExchangeIdentifier.ToString(), QuariDorLocationID = p.AuthenticationLocationID.ToString(),
                Address = $"{p.AddressLine1} {p.AddressLine2}".Trim(), p.City, p.State, ZipCode = p.ZIP, PhoneNumber = p.Phone, p.PhoneExtension,
                EmailAddress = p.Email, p.WebsiteAddress, p.SmsPhone, LocationImageID = p.Image?.ImageID, p.Features,
                TimeZone = new { TimeZoneID = 1, TimeZoneName = p.TimeZone?.Name, UtcOffset = State.OffsetHours(p), p.TimeZone?.Abbreviation, ID = 1, Label = p.TimeZone?.Name },
            }).ToList()));

        g.MapPut("/Users/LorririaMap", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            await Web.Body(r);
            if (a == null) return Web.Text("Please sign in again.", 401);
            a.LorririaMapped = true;
            return Web.Json(new[] { new { Result = AccountRoutes.Success } });
        });
    }
}
