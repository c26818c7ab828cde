/*
 * Stores one patient in the local Realm database and ties it to its pharmacies, profile lists,
 * messages and reminders. A patient is identified by the pair PioneerPersonID plus
 * DataExchangeIdentifier: SetKey joins them into the primary key, and LinkProfileInfo copies
 * PioneerPersonID onto each profile child before saving. The profile getters return the stored
 * lists unless the shared ProfileCalled flag is unset or ProfileInfoManager asks for an update; in
 * that case they download first and report any failure. Delete either removes one pharmacy link,
 * or deletes the patient on the server and then clears its messages, reminders, profile and stored
 * record. The static lookups load every stored Patient into memory and filter there.
 */
using Newtonsoft.Json;
using NorveNex.DependencyServices;
using NorveNex.Models.Locations;
using NorveNex.Models.Medication;
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients.Profile;
using NorveNex.Models.Reminders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.LocationServices;
using NorveNex.Models.ServiceRequests.PatientServices;
using Realms;
using Xamarin.Forms;
using Serilog;

namespace NorveNex.Models.Patients
{
    /// <summary>
    /// Properties with a body, such as FullName, Messages and the Guid helpers, are computed on
    /// each read and are not stored.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Patient : RealmObject
    {
        [WovenProperty, Preserve]
        public DateTimeOffset DateOfBirth { get; set; }

        [WovenProperty, Preserve]
        public string FirstName { get; set; }

        [WovenProperty, Preserve]
        public bool IsAuthorized { get; set; }

        [WovenProperty, Preserve]
        public bool IsUser { get; set; }

        /// <summary>
        /// Alias of IsUser with no storage of its own; GetPrimaryPatientAtPrimaryLocation selects
        /// the login patient through it.
        /// </summary>
        public bool IsLoginAccount
        {
            get { return IsUser; }
            set { IsUser = value; }
        }

        [WovenProperty, Preserve]
        public bool IsPrimaryAccountForLocation { get; set; }

        [WovenProperty, Preserve]
        public string LastName { get; set; }

        [WovenProperty, Preserve]
        public int MedTotalCount { get; set; }

        [WovenProperty, Preserve]
        public string MiddleName { get; set; }

        /// <summary>
        /// Middle name, suffix and salutation are left out, and a null part becomes empty text; for
        /// example, FirstName "Ann" with a null LastName gives "Ann ".
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";

        [WovenProperty, Preserve]
        public string Suffix { get; set; }

        [WovenProperty, Preserve]
        public string Salutation { get; set; }

        [WovenProperty, Preserve]
        public string SMSEmailAddress { get; set; }

        [WovenProperty, Preserve]
        public string PioneerPersonID { get; set; }

        [WovenProperty, Preserve]
        public string GlobalUserID { get; set; }

        [WovenProperty, Preserve]
        public string QuariDorLocationID { get; set; }

        [WovenProperty, Preserve]
        public string NorveNexPatientID { get; set; }

        [WovenProperty, Preserve]
        public string PatientRecordNumber { get; set; }

        [WovenProperty, Preserve]
        public bool PatientHadMessageDeleted { get; set; }

        [WovenProperty, Preserve]
        public int RefillCount { get; set; }

        [WovenProperty, Preserve]
        public DateTimeOffset TimeOfLastMessageFetch { get; set; }

        /// <summary>
        /// This should be set by SetKey and doesn't need to be set by the application.
        /// </summary>
        [PrimaryKey, WovenProperty, Preserve]
        public string Key { get; set; }

        /// <summary>
        /// Filled from the JSON key "medications". LinkProfileInfo keys each entry, DeleteProfile
        /// deletes each one, and GetMedicationsAsync hands out a sorted copy rather than this live
        /// list.
        /// </summary>
        [JsonProperty("medications")]
        [WovenProperty, Preserve]
        public IList<MedicationInformation> Medications { get; }

        /// <summary>
        /// Filled from JSON "allergies"; LinkProfileInfo stamps each entry with this patient's
        /// PioneerPersonID and rebuilds its key.
        /// </summary>
        [JsonProperty("allergies")]
        [WovenProperty, Preserve]
        public IList<Allergy> Allergies { get; }

        /// <summary>
        /// Filled from JSON "healthTeamMembers"; keyed to the patient the same way as Allergies.
        /// </summary>
        [JsonProperty("healthTeamMembers")]
        [WovenProperty, Preserve]
        public IList<HealthcareTeamMember> HealthTeamMembers { get; }

        /// <summary>
        /// Filled from JSON "thirdPartyPayMethods"; keyed to the patient the same way as Allergies.
        /// </summary>
        [JsonProperty("thirdPartyPayMethods")]
        [WovenProperty, Preserve]
        public IList<InsurancePolicy> ThirdPartyPayMethods { get; }

        [WovenProperty, Preserve]
        public string DataExchangeIdentifier { get; set; }

        /// <summary>
        /// Static, so there is one flag for every Patient instance. The four profile getters skip
        /// the download only when it is true and ProfileInfoManager reports that no update is due.
        /// </summary>
        public static bool ProfileCalled { get; set; }

        [WovenProperty, Preserve]
        public bool MessagesDownloaded { get; set; }

        /// <summary>
        /// Rebuilt on each read. Every Message is loaded, and a message is kept when at least one
        /// of its MessageAboutUsers has a PioneerRecordID equal to PioneerPersonID ignoring case,
        /// and a DataExchangeIdentifierID whose ToString() equals DataExchangeIdentifier exactly.
        /// </summary>
        public IList<Message> Messages
        {
            get =>
                RealmManager
                    .All<Message>()
                    .ToList()
                    .Where(m => m.MessageAboutUsers
                        .Where(u => (u.PioneerRecordID.ToLower() == PioneerPersonID.ToLower() && u.DataExchangeIdentifierID?.ToString() == DataExchangeIdentifier))
                        .Count() > 0).ToList();
        }

        [Preserve]
        public Patient()
        {
            // Starts the last-fetch marker at a fixed early point instead of DateTimeOffset's
            // default. The DateTime is converted implicitly using the device's local offset.
            TimeOfLastMessageFetch = new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Call SetKey() when updating any of the primary keys: PioneerPersonID
        /// The Key needs to be updated so Realm can locate the correct item to update.
        /// </summary>
        public void SetKey()
        {
            // Plain concatenation with no separator: PioneerPersonID "12" and
            // DataExchangeIdentifier "ab" give "12ab". A null part adds nothing, so the key is
            // then just the other part.
            Key = PioneerPersonID + DataExchangeIdentifier;
        }

        public Patient GetRealmInstance()
        {
            // Linear scan over every stored Patient, comparing both identifiers ignoring case. It
            // can therefore find the stored copy of a detached object whose fields differ from it
            // only in case. Returns the first match, or null.
            foreach (var p in RealmManager.Realm.All<Patient>())
            {
                if (p.PioneerPersonID.Equals(PioneerPersonID, StringComparison.OrdinalIgnoreCase) &&
                    p.DataExchangeIdentifier.Equals(DataExchangeIdentifier, StringComparison.OrdinalIgnoreCase))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Sorts the current Messages set by SentOn in ascending order and takes the first. Null
        /// when no message matches this patient.
        /// </summary>
        public DateTimeOffset? TimeOfOldestMessage => Messages.OrderBy(m => m.SentOn).FirstOrDefault()?.SentOn;

        public bool IsInRealm() => GetRealmInstance() != null;

        /// <summary>
        /// Returns null on success, or the server's error message. Local data is changed only after
        /// the server request succeeds. When no location is passed, the first pharmacy whose
        /// patient list contains this object is used.
        /// </summary>
        public async Task<string> Delete(Page currentPage, Location location = null)
        {
            location = location ?? await GetLocation();
            // With more than one pharmacy, only the link to this one is removed, both on the
            // server and locally. The method then returns before the full local cleanup below.
            if (await IsAtMultipleLocations())
            {
                // The patient's record ID at this pharmacy, or PioneerPersonID when no link
                // matches.
                var recordID = GetPioneerPersonID(location.DataExchangeIdentifier);
                var response = await RemovePatientLocationRequest.Remove(recordID, location.QuariDorLocationID, location.DataExchangeIdentifier);

                if (response.IsError)
                    return response.ErrorMessage;

                // The patient stays at its other pharmacies, without this link and its messages; when this was its
                // own pharmacy, the one left becomes its own.
                RealmManager.Remove(GetMessages(recordID, location.DataExchangeIdentifier).Concat<RealmObject>(Locations.Where(l => l.DataExchangeIdentifier == location.DataExchangeIdentifierGuid)).ToList());
                // Both identifiers are set in a single write, so anything keyed on the pair sees
                // the remaining pharmacy's values together.
                if (string.Equals(recordID, PioneerPersonID, StringComparison.OrdinalIgnoreCase))
                    RealmManager.Write(() => { PioneerPersonID = Locations.First().PioneerPersonIDString; DataExchangeIdentifier = Locations.First().DataExchangeIdentifierString; });
                return null;
            }
            else
            {
                // Single-pharmacy case: the server deletes the whole patient by NorveNexPatientID.
                // Any messages in the response are shown on currentPage before local data is
                // removed.
                var response = await RemovePatientRequest.PatientDelete(NorveNexPatientID);
                if (response.IsError)
                    return response.ErrorMessage;

                await response.ShowMessages(currentPage);
            }

            // Cleanup order is messages and the matching User, then reminders, then profile lists,
            // and last the Patient itself. The earlier steps still read this object's
            // PioneerPersonID and lists.
            DeleteMessages();
            DeleteReminders();
            DeleteProfile();

            // Looks the stored copy up again instead of removing this object, so a detached
            // instance also works. Nothing is removed when no stored copy is found.
            RealmManager.Write(() =>
            {
                Patient patient = GetRealmInstance();
                if (patient != null)
                    RealmManager.Remove(patient);
            });

            return null;
        }

        private void DeleteMessages()
        {
            // Matches on PioneerPersonID alone, ignoring case, so messages about this record ID go
            // whatever their pharmacy. Only the first User with that record ID is removed.
            foreach (var m in RealmManager.Realm.All<Message>().ToList().Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == PioneerPersonID.ToLower())))
                RealmManager.Remove(m);

            var users = RealmManager.Realm.All<User>().ToList().Where(user => user.PioneerRecordID?.ToLower() == PioneerPersonID?.ToLower()).ToList();
            if (users.Any())
                RealmManager.Remove(users.First());
        }

        private void DeleteReminders()
        {
            // Reminders are matched by their Patient's PioneerPersonID, ignoring case. Their IDs
            // are collected during removal so that snooze notifications and scheduled trackers for
            // them can be cleared afterwards.
            var reminders = RealmManager.Realm.All<Reminder>().ToList().Where(r => string.Equals(r.Patient.PioneerPersonID, PioneerPersonID, StringComparison.OrdinalIgnoreCase));
            var identifiers = new List<string>();
            foreach (var reminder in reminders)
            {
                identifiers.Add(reminder.ReminderID);
                RealmManager.Remove(reminder);
            }

            SnoozeNotification.DeleteNotificationWithReminderIDs(RealmManager.Realm, identifiers);
            ScheduledReminder.DeleteTrackerWithReminderIDs(RealmManager.Realm, identifiers);

            // Runs after the removals, so scheduling covers only the reminders that remain.
            ReminderManager.ScheduleReminders();
        }

        private void DeleteProfile()
        {
            // Each medication goes through its own Delete; the other three lists are removed as
            // whole collections.
            foreach (var medInfo in Medications)
                medInfo.Delete();

            RealmManager.Remove(Allergies);
            RealmManager.Remove(HealthTeamMembers);
            RealmManager.Remove(ThirdPartyPayMethods);
        }

        private async Task<Location> GetLocation()
        {
            // Awaits each pharmacy's patient list in turn and returns the first list that contains
            // this object, or null when none does.
            var locations = LocationManager.GetAllLocations();
            foreach (var location in locations)
            {
                var patients = await location.GetPatientsAsync();
                if (patients.Contains(this))
                    return location;
            }
            return null;
        }

        public async Task<IList<Allergy>> GetAllergiesAsync(bool shouldDisplayErrorAlert, bool shouldShowLoadingDialog, Action<string> onError = null)
        {
            // Cached path: the stored list comes back with no network call and no loading screen.
            if (Patient.ProfileCalled && !ProfileInfoManager.ProfileInfoNeedsUpdate())
                return Allergies;

            if (shouldShowLoadingDialog)
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_Loading);

            // The download refreshes the stored profile, so the same Allergies list is returned
            // afterwards. On failure the error is logged, optionally shown on the top page of the
            // main navigation stack, and passed to onError, and the old list is still returned.
            // The loading screen is hidden on both paths, even when it was not shown.
            try
            {
                await ProfileInfoManager.DownloadProfileInfo();
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
            catch (Exception e)
            {
                Log.Error(e, "GetAllergiesAsyncException");
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (shouldDisplayErrorAlert)
                    await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, e.Message, AppResources.Cancel);

                onError?.Invoke(e.Message);
            }

            return Allergies;
        }

        /// <summary>
        /// Same cache-or-download flow as GetAllergiesAsync, returning HealthTeamMembers.
        /// </summary>
        public async Task<IList<HealthcareTeamMember>> GetHealthTeamMembersAsync(bool shouldDisplayErrorAlert, bool shouldShowLoadingDialog, Action<string> onError = null)
        {
            if (Patient.ProfileCalled && !ProfileInfoManager.ProfileInfoNeedsUpdate())
                return HealthTeamMembers;

            if (shouldShowLoadingDialog)
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_Loading);

            try
            {
                await ProfileInfoManager.DownloadProfileInfo();
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
            catch (Exception e)
            {
                Log.Error(e, "GetHealthTeamMembersAsyncException");
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (shouldDisplayErrorAlert)
                    await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, e.Message, AppResources.Cancel);

                onError?.Invoke(e.Message);
            }

            return HealthTeamMembers;
        }

        /// <summary>
        /// Returns the live stored list, unsorted and without any download, unlike
        /// GetMedicationsAsync.
        /// </summary>
        public IList<MedicationInformation> GetMedicationsSync()
        {
            return Medications;
        }

        /// <summary>
        /// Same flow as GetAllergiesAsync, but both return paths give a new list sorted by
        /// DispensedItemName. Callers get a snapshot rather than the live list, or null only when
        /// Medications is null.
        /// </summary>
        public async Task<IList<MedicationInformation>> GetMedicationsAsync(bool shouldDisplayErrorAlert, bool shouldShowLoadingDialog, Action<string> onError = null)
        {
            if (Patient.ProfileCalled && !ProfileInfoManager.ProfileInfoNeedsUpdate())
                return Medications?.OrderBy(m => m.DispensedItemName).ToList();

            if (shouldShowLoadingDialog)
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_Loading);

            try
            {
                await ProfileInfoManager.DownloadProfileInfo();
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
            catch (Exception e)
            {
                Log.Error(e, "GetMedicationsAsyncException");
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (shouldDisplayErrorAlert)
                    await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, e.Message, AppResources.Cancel);

                onError?.Invoke(e.Message);
            }

            return Medications?.OrderBy(m => m.DispensedItemName).ToList();
        }

        /// <summary>
        /// Realm write transactions cannot be nested, so inside an open transaction the add runs
        /// directly; otherwise it is wrapped in its own write.
        /// </summary>
        public void AddMedication(MedicationInformation medication)
        {
            if (RealmManager.Realm.IsInTransaction)
                AddMedicationNoWrite(medication);
            else
                RealmManager.Write(() => { AddMedicationNoWrite(medication); });
        }

        private void AddMedicationNoWrite(MedicationInformation medication)
        {
            // Stores the medication first only when no stored copy exists, then appends it to this
            // patient's list. Calling this twice with the same medication appends it twice.
            if (medication.GetRealmInstance() == null)
                RealmManager.AddOrUpdate(medication);

            Medications.Add(medication);
        }

        /// <summary>
        /// Same cache-or-download flow as GetAllergiesAsync, returning ThirdPartyPayMethods.
        /// </summary>
        public async Task<IList<InsurancePolicy>> GetThirdPartyPayMethodsAsync(bool shouldDisplayErrorAlert, bool shouldShowLoadingDialog, Action<string> onError = null)
        {
            if (Patient.ProfileCalled && !ProfileInfoManager.ProfileInfoNeedsUpdate())
                return ThirdPartyPayMethods;

            if (shouldShowLoadingDialog)
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_Loading);

            try
            {
                await ProfileInfoManager.DownloadProfileInfo();
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
            catch (Exception e)
            {
                Log.Error(e, "GetThirdPartyPayMethodsAsyncException");
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (shouldDisplayErrorAlert)
                    await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, e.Message, AppResources.Cancel);

                onError?.Invoke(e.Message);
            }

            return ThirdPartyPayMethods;
        }

        /// <summary>
        /// Both identifiers must match exactly, including case. Returns false when no status record
        /// matches.
        /// </summary>
        public bool IsUnderage()
        {
            var status = RealmManager.Realm.All<PatientUnderageStatus>().
                              ToList().
                              Where(s => s.PioneerPersonID == PioneerPersonID && s.DataExchangeIdentifierID == DataExchangeIdentifier).
                              FirstOrDefault();

            return status?.IsUnderage ?? false;
        }

        /// <summary>
        /// Same lookup as IsUnderage, but compares the identifier through ToString() and returns
        /// the record itself, or null when none matches.
        /// </summary>
        public PatientUnderageStatus UnderageStatus
        {
            get =>
                RealmManager.Realm.All<PatientUnderageStatus>().
                                  ToList().
                                  Where(s => s.PioneerPersonID == PioneerPersonID && s.DataExchangeIdentifierID.ToString() == DataExchangeIdentifier).
                                  FirstOrDefault();
        }

        /// <summary>
        /// Counts entries, across every pharmacy's patient list, whose NorveNexPatientID equals
        /// this one ignoring case. Each list is awaited in turn. The result is true from two
        /// upward: a patient present at pharmacies A and B gives 2. An entry listed twice at one
        /// pharmacy also counts twice.
        /// </summary>
        public async Task<bool> IsAtMultipleLocations()
        {
            var locations = LocationManager.GetAllLocations();

            var patientLocationCount = 0;
            foreach (var location in locations)
            {
                var patients = await location.GetPatientsAsync();
                foreach (var patient in patients)
                {
                    if (patient.NorveNexPatientID.ToLower() == NorveNexPatientID.ToLower())
                        patientLocationCount += 1;
                }
            }
            return patientLocationCount > 1;
        }

        #region Group and location members

        [WovenProperty, Preserve]
        public int Age { get; set; }

        [WovenProperty, Preserve]
        public string DisplayName { get; set; }

        [WovenProperty, Preserve]
        public string PreferredName { get; set; }

        [WovenProperty, Preserve]
        public string EmailAddress { get; set; }

        [WovenProperty, Preserve]
        public string Gender { get; set; }

        [WovenProperty, Preserve]
        public string UserName { get; set; }

        [WovenProperty, Preserve]
        public string GroupOwnerID { get; set; }

        [WovenProperty, Preserve]
        public bool IsGroupOwner { get; set; }

        [WovenProperty, Preserve]
        public bool IsGroupMember { get; set; }

        [WovenProperty, Preserve]
        public bool IsPrimary { get; set; }

        [WovenProperty, Preserve]
        public DateTimeOffset? TimeOfLastProfileDownload { get; set; }

        [WovenProperty, Preserve]
        public IList<string> GroupNorveNexPatientIDs { get; }

        /// <summary>
        /// The pharmacies this patient is linked to, with the patient's record ID at each.
        /// </summary>
        [WovenProperty, Preserve]
        public IList<PatientLocation> Locations { get; }

        /// <summary>
        /// Null instead of an exception when the text is null or not a GUID, so comparisons with
        /// link GUIDs then find no match.
        /// </summary>
        public Guid? NorveNexPatientIDGuid => Guid.TryParse(NorveNexPatientID, out Guid id) ? id : (Guid?)null;

        /// <summary>
        /// Same parse as NorveNexPatientIDGuid; UpdateLocations and IsPatientAtLocation compare
        /// links against this value.
        /// </summary>
        public Guid? DataExchangeIdentifierGuid => Guid.TryParse(DataExchangeIdentifier, out Guid id) ? id : (Guid?)null;

        /// <summary>
        /// Replaces the patient's pharmacy links; the record ID at the patient's own pharmacy (else the first)
        /// becomes PioneerPersonID.
        /// </summary>
        public void UpdateLocations(IList<PatientLocation> locations)
        {
            // Old link objects are deleted from the store, not just unlinked, before the new ones
            // are added, all in one write. DataExchangeIdentifier is filled only when it is null.
            // With an empty list, both identifiers stay unchanged.
            RealmManager.Write(() =>
            {
                RealmManager.Remove(Locations.ToList());
                Locations.Clear();
                foreach (var location in locations)
                    Locations.Add(location);

                // For example, with links for pharmacies X then Y and DataExchangeIdentifier equal
                // to Y, Y's record ID is chosen; with no match, X's record ID is chosen.
                var own = locations.FirstOrDefault(l => l.DataExchangeIdentifier == DataExchangeIdentifierGuid) ?? locations.FirstOrDefault();
                if (own != null)
                {
                    PioneerPersonID = own.PioneerPersonIDString;
                    if (DataExchangeIdentifier == null)
                        DataExchangeIdentifier = own.DataExchangeIdentifierString;
                }
            });
        }

        /// <summary>
        /// Compares the link's identifier text ignoring case. Falls back to this patient's current
        /// PioneerPersonID for pharmacies that are not in Locations.
        /// </summary>
        public string GetPioneerPersonID(string dataExchangeIdentifier)
        {
            return Locations.FirstOrDefault(l => string.Equals(l.DataExchangeIdentifierString, dataExchangeIdentifier, StringComparison.OrdinalIgnoreCase))?.PioneerPersonIDString
                ?? PioneerPersonID;
        }

        /// <summary>
        /// Unlike the Messages property, both comparisons ignore case, and a missing
        /// DataExchangeIdentifierID compares as null. Delete uses this to find one pharmacy's
        /// messages for removal.
        /// </summary>
        public List<Message> GetMessages(string pioneerPersonID, string dataExchangeIdentifier)
        {
            return RealmManager.All<Message>().ToList()
                .Where(m => m.MessageAboutUsers.Any(u => string.Equals(u.PioneerRecordID, pioneerPersonID, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.DataExchangeIdentifierID?.ToString(), dataExchangeIdentifier, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// Convenience overload with no loading screen and no onError callback; a null result
        /// becomes an empty list.
        /// </summary>
        public async Task<List<MedicationInformation>> GetMedicationsAsync(bool shouldDisplayErrorAlert = false)
        {
            return (await GetMedicationsAsync(shouldDisplayErrorAlert, false))?.ToList() ?? new List<MedicationInformation>();
        }

        /// <summary>
        /// Loads every patient and returns the first, in store order, whose NorveNexPatientID
        /// matches ignoring case, or null.
        /// </summary>
        public static Patient GetPatientByNorveNexPatientID(string norveNexPatientID)
        {
            return RealmManager.All<Patient>().ToList().FirstOrDefault(p => string.Equals(p.NorveNexPatientID, norveNexPatientID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the patient's own identifier or any of its links equals the given GUID. False
        /// when no patient has that ID.
        /// </summary>
        public static bool IsPatientAtLocation(string norveNexPatientID, Guid dataExchangeIdentifier)
        {
            var patient = GetPatientByNorveNexPatientID(norveNexPatientID);
            return patient != null && (patient.DataExchangeIdentifierGuid == dataExchangeIdentifier || patient.Locations.Any(l => l.DataExchangeIdentifier == dataExchangeIdentifier));
        }

        /// <summary>
        /// The signed-in account holder's record ID at the given pharmacy.
        /// </summary>
        public static Guid? GetAccountHolderPioneerPersonID(string dataExchangeIdentifier)
        {
            // Returns the link's PioneerPersonID as a Guid rather than as text. Null when the
            // holder patient, or its link to that pharmacy, is not found.
            var holder = GetPatientByNorveNexPatientID(Security.User.AccountUser.Current?.NorveNexPatientID);
            return holder?.Locations.FirstOrDefault(l => string.Equals(l.DataExchangeIdentifierString, dataExchangeIdentifier, StringComparison.OrdinalIgnoreCase))?.PioneerPersonID;
        }

        #endregion

        #region Static Methods
        public static Patient GetPatient(string pioneerRecordID, string DataExchangeIdentifier)
        {
            try
            {
                // Matches either the patient's own ID pair exactly or any link carrying that pair.
                // First throws when nothing matches, and the catch turns that into a logged error
                // and null.
                return RealmManager.Realm.All<Patient>().ToList().First(p => p.PioneerPersonID == pioneerRecordID && p.DataExchangeIdentifier == DataExchangeIdentifier
                    || p.Locations.Any(l => l.PioneerPersonIDString == pioneerRecordID && l.DataExchangeIdentifierString == DataExchangeIdentifier));
            }
            catch (Exception e)
            {
                Log.Error(e, "GetPatientException");
                return null;
            }
        }

        public static Patient GetPatientByPatientID(string norveNexPatientID, string dataExchangeIdentifier)
        {
            try
            {
                // Exact, case-sensitive match on both IDs; Locations is not consulted.
                return RealmManager.All<Patient>().ToList().FirstOrDefault(p => p.NorveNexPatientID == norveNexPatientID && p.DataExchangeIdentifier == dataExchangeIdentifier);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetPatientByPatientIDException");
                return null;
            }
        }

        public static async Task<Patient> GetPrimaryPatient(string forQuariDorLocationID)
        {
            var location = new Location();
            try
            {
                // If Find throws, location keeps the unsaved new Location() assigned above and the
                // code below still runs against it. If Find simply finds nothing, it returns null
                // and the method returns null.
                location = RealmManager.Realm.Find<Location>(forQuariDorLocationID);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetPrimaryPatientException");
                await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(AppResources.Error, AppResources.Errors_LocationNotFound, AppResources.StandardButtons_Ok);
            }
            
            if (location != null)
            {
                var patients = await location.GetPatientsAsync();
                if (patients.Any())
                {
                    // The first patient flagged as primary for the location, or null when none is
                    // flagged.
                    var primary = patients.Where(p => p.IsPrimaryAccountForLocation).FirstOrDefault();
                    return primary;
                }
            }

            return null;
        }

        public static Patient GetPrimaryPatientByDataExchangeIdentifierID(string dataExchangeIdentifierID)
        {
            try
            {
                // A patient counts when its own identifier matches exactly or any link matches
                // ignoring case. The first counted patient flagged IsPrimaryAccountForLocation is
                // returned.
                var patients = RealmManager.Realm.All<Patient>().ToList().FindAll(p => p.DataExchangeIdentifier == dataExchangeIdentifierID
                    || p.Locations.Any(l => string.Equals(l.DataExchangeIdentifierString, dataExchangeIdentifierID, StringComparison.OrdinalIgnoreCase)));
                foreach (var patient in patients)
                {
                    if (patient.IsPrimaryAccountForLocation)
                        return patient;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "GetPrimaryPatientByDataExchangeIdentifierIDException");
                return null;
            }
            return null;
        }

        public static List<Patient> GetAllPatientsAtLocation(string dataExchangeIdentifierID)
        {
            var patients = new List<Patient>();
            try
            {
                // Checks only the patient's own DataExchangeIdentifier, as an exact match, so
                // patients linked there only through Locations are not included. On error an empty
                // list is returned.
                patients = RealmManager.Realm.All<Patient>().ToList().FindAll(p => p.DataExchangeIdentifier == dataExchangeIdentifierID);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetAllPatientsAtLocationException");
            }

            return patients;
        }

        public static Patient GetPrimaryPatientAtPrimaryLocation()
        {
            try
            {
                // The first stored patient whose IsUser flag is set, or null.
                return RealmManager.Realm.All<Patient>().ToList().FirstOrDefault(p => p.IsLoginAccount);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetPrimaryPatientAtPrimaryLocationException");
                return null;
            }
        }
        #endregion Static Methods

        /// <summary>
        /// When saving patients that are a part of other objects this method should be called first to ensure the appropriate links
        /// to other objects are made.
        /// </summary>
        public void LinkProfileInfo()
        {
            // Order matters: each child's key is built from the ID just copied onto it, so
            // PioneerPersonID must already hold its final value. The patient's own SetKey runs
            // last.
            foreach (var medInfo in Medications)
            {
                // Links Med Details to Medication Information
                foreach (var medDetail in medInfo.ListItems)
                {
                    medDetail.RxID = medInfo.RxID;
                    medDetail.SetKey();
                }
            }

            // Link allergies to patient
            foreach (var allergy in Allergies)
            {
                allergy.PioneerPersonID = this.PioneerPersonID;
                allergy.SetKey();
            }

            // Link Insurance Policy to Patient
            foreach (var insurance in ThirdPartyPayMethods)
            {
                insurance.PioneerPersonID = this.PioneerPersonID;
                insurance.SetKey();
            }

            // Link Healthcare member to patient
            foreach (var member in HealthTeamMembers)
            {
                member.PioneerPersonID = this.PioneerPersonID;
                member.SetKey();
            }

            // And finally, link the patient's key to the class itself
            SetKey();
        }
    }
}
