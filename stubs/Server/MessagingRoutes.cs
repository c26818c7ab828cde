// Stand-in for the app's back end: secure messaging, devices and push enrolment (under /messaging/Messaging and /lorriria-notifications).
using System.Text.Json.Nodes;

namespace NorveNex.Server;

/// <summary>
/// Serves the messaging, device and push-enrolment routes from the in-memory State. Messages are
/// StoredMessage entries whose Json is sent back as it is stored. Attachment bytes are kept in
/// State.Attachments under a new Guid, while each message lists only the id, file name and type.
/// Routes that check the caller answer 401 when there is none. They then filter with CanSee by
/// exchange identifier and lowercased person id, which is why stored AboutPersonID values are
/// lowercased. Each status change is appended to StatusHistory, and delivered or read receipts skip
/// messages sent from the app and leave a Read message as it is.
/// </summary>
public static class MessagingRoutes
{
    // MessageType, SourceType/DeliveryMethodType and StatusType values of the app's messaging model.
    const int SecureMessage = 4, PatientMessage = 7, FromPharmacySystem = 1, FromMobileApp = 2;
    const int Delivered = 1, PendingTransmission = 3, Read = 4, Transmitted = 5;

    static JsonObject User(Guid messageUserId, string displayName, Guid dei, string recordId) => new JsonObject
    {
        ["MessageUserID"] = messageUserId.ToString(), ["DisplayName"] = displayName, ["DataExchangeIdentifierID"] = dei.ToString(),
        ["PioneerRecordID"] = recordId, ["ChangedOn"] = DateTimeOffset.UtcNow.ToString("o"),
    };

    static void SetStatus(StoredMessage m, int status)
    {
        m.Json["StatusType"] = status;
        var history = m.Json["StatusHistory"] as JsonArray ?? (JsonArray)(m.Json["StatusHistory"] = new JsonArray());
        history.Add(new JsonObject { ["StatusHistoryID"] = Guid.NewGuid().ToString(), ["StatusType"] = status, ["StatusChangedOn"] = DateTimeOffset.UtcNow.ToString("o") });
    }

    /// <summary>Stores attachments (bytes kept apart, fetched with GetAttachments) and returns the message's attachment list without bytes.</summary>
    static JsonArray Keep(State s, IEnumerable<JsonObject> attachments, List<Guid> ids)
    {
        var list = new JsonArray();
        foreach (var at in attachments)
        {
            var id = Guid.NewGuid();
            ids.Add(id);
            s.Attachments[id] = new JsonObject
            {
                ["AttachmentID"] = id.ToString(), ["AttachmentFileName"] = at.Str("AttachmentFileName") ?? "attachment",
                ["AttachmentType"] = at.Int("AttachmentType"), ["AttachmentBytes"] = at.Str("AttachmentBytes"),
            };
            list.Add(new JsonObject { ["AttachmentID"] = id.ToString(), ["AttachmentFileName"] = at.Str("AttachmentFileName") ?? "attachment", ["AttachmentType"] = at.Int("AttachmentType") });
        }
        return list;
    }

    static StoredMessage Store(State s, Guid dei, string aboutPersonId, JsonObject json)
    {
        var m = new StoredMessage { MessageID = Guid.NewGuid(), Dei = dei, AboutPersonID = aboutPersonId.ToLowerInvariant(), ReceivedOnServer = DateTimeOffset.UtcNow, Json = json };
        json["MessageID"] = m.MessageID.ToString();
        json["ReceivedOnServer"] = m.ReceivedOnServer.ToString("o");
        json["IsSupported"] = true;
        s.Messages.Add(m);
        return m;
    }

    /// <summary>Posts a pharmacist's message into a patient's conversation (the documented test request).</summary>
    public static StoredMessage PharmacistReply(State s, JsonObject b, out string error)
    {
        error = null;
        var dei = b.Guid("LocationDEI") ?? b.Guid("DataExchangeIdentifier");
        var ph = s.Pharmacy(dei);
        var id = b.Guid("PatientID");
        var patient = s.Patient(id) ?? s.Person(id, dei).Patient;
        var record = patient?.RecordAt(dei ?? Guid.Empty);
        var staff = ph?.Staff.FirstOrDefault(x => x.EmployeeID == b.Guid("EmployeeID"))
                    ?? ph?.Staff.FirstOrDefault(x => x.EmployeeType == "Pharmacist") ?? ph?.Staff.FirstOrDefault();
        if (ph == null) { error = "Unknown LocationDEI."; return null; }
        if (record == null) { error = "That patient has no record at this pharmacy."; return null; }
        if (staff == null) { error = "This pharmacy has no staff to reply."; return null; }
        if (string.IsNullOrWhiteSpace(b.Str("Body")) && b.Str("AttachmentBase64") == null) { error = "Body is required."; return null; }
        string person = record.PioneerPersonID.ToString();
        var ids = new List<Guid>();
        var attachments = b.Str("AttachmentBase64") is string bytes
            ? new[] { new JsonObject { ["AttachmentFileName"] = b.Str("AttachmentFileName") ?? "document.pdf", ["AttachmentType"] = b.Int("AttachmentType") ?? 20, ["AttachmentBytes"] = bytes } }
            : new JsonObject[0];
        var json = new JsonObject
        {
            ["Type"] = SecureMessage, ["SourceType"] = FromPharmacySystem, ["DeliveryMethodType"] = FromMobileApp, ["Body"] = b.Str("Body"), ["BodyType"] = 2, ["EncodingType"] = 1,
            ["Sender"] = User(s.MessageUser(ph.DataExchangeIdentifier, staff.EmployeeID.ToString()), staff.DisplayName, ph.DataExchangeIdentifier, staff.EmployeeID.ToString()),
            ["Recipients"] = new JsonArray(User(s.MessageUser(ph.DataExchangeIdentifier, person), patient.DisplayName, ph.DataExchangeIdentifier, person)),
            ["MessageAboutUsers"] = new JsonArray(User(s.MessageUser(ph.DataExchangeIdentifier, person), patient.DisplayName, ph.DataExchangeIdentifier, person)),
            ["Attachments"] = Keep(s, attachments, ids), ["SentOn"] = DateTimeOffset.UtcNow.ToString("o"),
            ["TrackDelivery"] = true, ["TrackReading"] = true, ["FileGroupID"] = b.Guid("FileGroupID")?.ToString(),
        };
        var m = Store(s, ph.DataExchangeIdentifier, person, json);
        SetStatus(m, Transmitted);
        return m;
    }

    static IResult Denied() => Web.Json(new { ErrorTextAdditional = "Please sign in again.", ErrorCodes = new[] { 1 } }, 401);

    static List<StoredMessage> Mine(State s, Account a, IEnumerable<string> ids)
    {
        var wanted = ids.Select(i => Guid.TryParse(i, out var g) ? g : Guid.Empty).ToHashSet();
        return s.Messages.Where(m => wanted.Contains(m.MessageID) && s.CanSee(a, m.Dei, m.AboutPersonID)).ToList();
    }

    public static void Map(RouteGroupBuilder g, RouteGroupBuilder notifications, State s)
    {
        g.MapPost("/SyncPatientMessages", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Denied();
            var dei = b.Guid("DataExchangeIdentifierID") ?? Guid.Empty;
            string person = (b.Str("AboutUserPioneerPersonID") ?? b.Str("PioneerPersonID"))?.ToLowerInvariant();
            if (!s.CanSee(a, dei, person)) return Web.Json(new { ErrorTextAdditional = "This conversation is not in your account.", MessagesToAddUpdate = new object[0] });
            var live = s.Messages.Where(m => m.Dei == dei && m.AboutPersonID == person).OrderBy(m => m.ReceivedOnServer).ToList();
            List<StoredMessage> add;
            var delete = new List<object>();
            if (b.Bool("GetXMostRecentMessagesForDateRange") == false)
            {
                // Reconcile: the current copy of every message, and the ids the server no longer has.
                var known = b.Strs("MessageIDList").Select(x => Guid.TryParse(x, out var id) ? id : Guid.Empty).ToHashSet();
                add = live;
                delete = known.Where(id => live.All(m => m.MessageID != id)).Select(id => (object)new { MessageID = id }).ToList();
            }
            else
            {
                var start = b.Date("StartDate");
                var end = b.Date("EndDate");
                var range = live.Where(m => (b.Bool("IsFirstDownloadOfMessages") == true || start == null || m.ReceivedOnServer > start)
                                            && (end == null || m.ReceivedOnServer < end));
                add = range.TakeLast(s.Config.XMostRecentMessages).ToList();
            }
            return Web.Json(new
            {
                MessagesToAddUpdate = add.Select(m => m.Json).ToList(), MessagesToDelete = delete,
                NextComparisonFilterDate = add.Any() ? add.Max(m => m.ReceivedOnServer) : (DateTimeOffset?)null,
                XMostRecentMessagesSetting = s.Config.XMostRecentMessages,
            });
        });

        g.MapPost("/CreatePatientMessage", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Denied();
            var msg = b.Obj("Message") ?? new JsonObject();
            var about = msg.Objs("MessageAboutUsers").FirstOrDefault() ?? msg.Obj("Sender");
            var dei = about?.Guid("DataExchangeIdentifierID") ?? msg.Objs("Recipients").FirstOrDefault()?.Guid("DataExchangeIdentifierID") ?? Guid.Empty;
            string person = about?.Str("PioneerRecordID")?.ToLowerInvariant();
            var ph = s.Pharmacy(dei);
            if (ph == null || !s.CanSee(a, dei, person)) return Web.Json(new { UserErrorMessage = "This patient is not linked to this pharmacy in your account." });
            var attachments = msg.Objs("Attachments").ToList();
            if (string.IsNullOrWhiteSpace(msg.Str("Body")) && !attachments.Any()) return Web.Json(new { UserErrorMessage = "Please enter a message." });
            var patient = s.Person(Guid.Parse(person), dei).Patient;
            var senderRecord = msg.Obj("Sender")?.Str("PioneerRecordID") ?? person;
            var sender = s.Person(Guid.TryParse(senderRecord, out var sid) ? sid : Guid.Empty, dei).Patient ?? patient;
            var ids = new List<Guid>();
            var json = new JsonObject
            {
                ["SourceMessageID"] = msg.Str("SourceMessageID"), ["Type"] = msg.Int("Type") ?? PatientMessage, ["SourceType"] = msg.Int("SourceType") ?? FromMobileApp,
                ["DeliveryMethodType"] = msg.Int("DeliveryMethodType") ?? FromMobileApp, ["Body"] = msg.Str("Body"), ["BodyType"] = msg["BodyType"]?.DeepClone(),
                ["EncodingType"] = msg.Int("EncodingType") ?? 1,
                ["Sender"] = User(s.MessageUser(dei, senderRecord), sender.DisplayName, dei, senderRecord.ToLowerInvariant()),
                ["Recipients"] = new JsonArray(User(s.MessageUser(dei, "pharmacy"), ph.Name, dei, null)),
                ["MessageAboutUsers"] = new JsonArray(User(s.MessageUser(dei, person), patient.DisplayName, dei, person)),
                ["Attachments"] = Keep(s, attachments, ids), ["SentOn"] = msg.Str("SentOn") ?? DateTimeOffset.UtcNow.ToString("o"),
                ["TrackDelivery"] = msg.Bool("TrackDelivery") ?? true, ["TrackReading"] = msg.Bool("TrackReading") ?? true,
            };
            var m = Store(s, dei, person, json);
            SetStatus(m, Transmitted);
            bool push = s.Devices.Values.Any(d => d.Str("Token") != null && d.Strs("Persons").Contains(person, StringComparer.OrdinalIgnoreCase));
            return Web.Json(new
            {
                MessageID = m.MessageID.ToString(), SourceMessageID = msg.Str("SourceMessageID"), AttachmentIds = ids.Any() ? ids : null, // none: null, as the app reads it
                PatientHasApp = true, PatientHasPushNotificationsEnabled = push, PatientIsLoggedOut = false,
            });
        });

        g.MapPost("/UpdatePatientMessagesDelivered", async (HttpRequest r) => Mark(s, r, await Web.Body(r), Delivered));
        g.MapPost("/UpdatePatientMessagesRead", async (HttpRequest r) => Mark(s, r, await Web.Body(r), Read));

        g.MapPost("/GetMessageBodyForUnsupportedMessages", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Denied();
            return Web.Json(new { UnsupportedMessages = Mine(s, a, b.Strs("MessageIDs")).Select(m => new { MessageID = m.MessageID.ToString(), MessageBody = m.Json.Str("Body") ?? "" }).ToList() });
        });

        g.MapPost("/GetAttachments", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Denied();
            var wanted = b.Strs("attachmentIDList").Select(x => Guid.TryParse(x, out var id) ? id : Guid.Empty).ToHashSet();
            var visible = s.Messages.Where(m => s.CanSee(a, m.Dei, m.AboutPersonID))
                .SelectMany(m => m.Json.Objs("Attachments")).Select(x => x.Guid("AttachmentID") ?? Guid.Empty).ToHashSet();
            return Web.Json(new { Attachments = wanted.Where(id => visible.Contains(id) && s.Attachments.ContainsKey(id)).Select(id => s.Attachments[id]).ToList() });
        });

        g.MapPost("/UpdateAttachmentTrackingHistory", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            foreach (var item in b.Objs("data"))
                if (item.Guid("AttachmentID") is Guid id && s.Attachments.TryGetValue(id, out var at))
                {
                    var history = at["TrackingHistory"] as JsonArray ?? (JsonArray)(at["TrackingHistory"] = new JsonArray());
                    history.Add(item.DeepClone());
                }
            return Web.Json(new { Successful = true });
        });

        g.MapPost("/GetEmployeeInfo", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            var employees = new List<object>();
            foreach (var e in b.Objs("EmployeeIDs"))
            {
                var ph = s.Pharmacy(e.Guid("DataExchangeIdentifier") ?? b.Guid("RemoteUserDEId"));
                var staff = (ph?.Staff ?? s.Seed.Pharmacies.SelectMany(p => p.Staff).ToList()).FirstOrDefault(x => x.EmployeeID == e.Guid("EmployeeID"));
                if (staff == null) continue;
                ph ??= s.Seed.Pharmacies.First(p => p.Staff.Contains(staff));
                employees.Add(new
                {
                    EmployeeID = staff.EmployeeID.ToString(), DataExchangeIdentifier = ph.DataExchangeIdentifier.ToString(), IsDeleted = false,
                    staff.DisplayName, DisplayInitials = $"{staff.FirstName?[..1]}{staff.LastName?[..1]}", staff.Salutation, staff.FirstName, staff.MiddleName,
                    staff.LastName, staff.Suffix, staff.EmployeeType, EmployeeProfileImage = staff.Photo, ChangedOn = "2026-01-01T00:00:00+00:00",
                });
            }
            return Web.Json(new { Employees = employees });
        });

        g.MapPost("/GetPatientUnderageStatus", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            return Web.Json(new
            {
                PatientUnderageStatusList = b.Objs("PatientAndDataExchangeIdentifier").Select(x =>
                {
                    var (p, _) = s.Person(x.Guid("PioneerPersonID"), x.Guid("DataExchangeIdentifierID"));
                    return new
                    {
                        DataExchangeIdentifierID = x.Str("DataExchangeIdentifierID"), PioneerPersonID = x.Str("PioneerPersonID"), IsUnderage = p != null && p.BornOn.AddYears(18) > DateTime.Today,
                        ErrorMessage = p == null ? "Patient not found." : null, DateOfBirth = p?.BornOn, OfAgeDate = p?.BornOn.AddYears(18),
                    };
                }).ToList(),
            });
        });

        // ---- Devices and push enrolment ----

        g.MapPost("/EnrollNotificationV2", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Denied();
            var token = b.Obj("NotificationToken") ?? new JsonObject();
            string deviceId = token.Str("DeviceID") ?? r.Header("evvorio-device.id") ?? "unknown";
            var persons = b.Strs("PatientPersonIDList").Where(p => Guid.TryParse(p, out var g2) && g2 != Guid.Empty).Select(p => p.ToLowerInvariant()).ToList();
            var device = Device(s, deviceId);
            device["Token"] = token.Str("Token");
            device["Registration"] = token.DeepClone();
            device["Persons"] = new JsonArray(persons.Select(p => (JsonNode)p).ToArray());
            device["AccountID"] = a.GlobalUserID.ToString();
            return Web.Json(new
            {
                NotificationTokensUpdated = persons.Select(p => new { NotificationTokenID = Guid.NewGuid().ToString(), PioneerPersonID = p, DeviceID = deviceId }).ToList(),
            });
        });

        g.MapPost("/UnenrollNotification", async (HttpRequest r) =>
        {
            var token = (await Web.Body(r)).Obj("NotificationToken");
            if (token?.Str("DeviceId") is string id && s.Devices.TryGetValue(id, out var device))
                device["Persons"] = new JsonArray(device.Strs("Persons").Where(p => !string.Equals(p, token.Str("PatientPersonId"), StringComparison.OrdinalIgnoreCase)).Select(p => (JsonNode)p).ToArray());
            return Web.Json(new { Successful = true });
        });

        g.MapPost("/UpdateDeviceStatusInformation", async (HttpRequest r) =>
        {
            var b = await Web.Body(r);
            string id = b.Str("DeviceID") ?? r.Header("evvorio-device.id");
            if (id == null) return Web.Json(new { ErrorTextAdditional = "DeviceID is required.", Successful = false });
            var device = Device(s, id);
            device["Status"] = b.DeepClone();
            device["StatusOn"] = DateTimeOffset.UtcNow.ToString("o");
            device["FirstInstalledVersion"] = r.Header("evvorio-app.FirstInstalledVersion");
            if (b.Bool("IsLoggingOut") == true) { device["Persons"] = new JsonArray(); device.Remove("AccountID"); }
            return Web.Json(new { Successful = true, HasNotificationToken = device.Str("Token") != null, TimeOfLastUpdate = DateTimeOffset.UtcNow });
        });

        notifications.MapPost("/push-notification/api/device", async (HttpRequest r) =>
        {
            var a = s.Caller(r);
            var b = await Web.Body(r);
            if (a == null) return Web.Text("Unauthorized", 401);
            string id = b.Str("deviceId");
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(b.Str("remoteNotificationToken"))) return Web.Text("deviceId and remoteNotificationToken are required.", 400);
            var now = DateTime.UtcNow;
            var registered = s.LorririaDevices.TryGetValue(id, out var old) ? old.Str("registrationTimestamp") : now.ToString("o");
            var device = new JsonObject
            {
                ["deviceId"] = id, ["userId"] = a.GlobalUserID.ToString(), ["deviceName"] = b.Str("deviceName"), ["platform"] = b.Str("platform"),
                ["remoteNotificationToken"] = b.Str("remoteNotificationToken"), ["registrationTimestamp"] = registered, ["lastActiveTimestamp"] = now.ToString("o"),
            };
            s.LorririaDevices[id] = device;
            return Web.Json(device);
        });

        notifications.MapDelete("/push-notification/api/device/{deviceId}", (HttpRequest r, string deviceId) =>
            s.Caller(r) == null ? Web.Text("Unauthorized", 401)
            : s.LorririaDevices.Remove(deviceId) ? Web.Text("Device removed.") : Web.Text("Device not found.", 404));

        // ---- The one test hook ----

        g.MapPost("/Test/PharmacistReply", async (HttpRequest r) =>
        {
            var m = PharmacistReply(s, await Web.Body(r), out string error);
            return m == null ? Web.Text(error, 400) : Web.Json(new { MessageID = m.MessageID.ToString() });
        });
    }

    static JsonObject Device(State s, string id)
    {
        if (!s.Devices.TryGetValue(id, out var device)) s.Devices[id] = device = new JsonObject { ["DeviceID"] = id };
        return device;
    }

    /// <summary>Delivered/read receipts: only for messages sent to the patient, and a status never goes back.</summary>
    static IResult Mark(State s, HttpRequest r, JsonObject b, int status)
    {
        var a = s.Caller(r);
        if (a == null) return Denied();
        foreach (var m in Mine(s, a, b.Objs("messageInfo").Select(x => x.Str("MessageID"))))
        {
            int current = m.Json.Int("StatusType") ?? PendingTransmission;
            bool toPatient = m.Json.Int("SourceType") != FromMobileApp;
            if (toPatient && current != Read && current != status) SetStatus(m, status);
        }
        return Web.Json(new { Successful = true });
    }
}
