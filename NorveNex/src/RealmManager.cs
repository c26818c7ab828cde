/*
 * Opens the app's single Realm database in encrypted form, moves any older unencrypted file into
 * it, and wraps common read and write calls around it. The static constructor builds the instance
 * through CreateRealm. The key comes from a hardware key plus a random signature kept in
 * SecureStorage, and realmCreationCompleted is then completed for anyone awaiting startup. Schema
 * upgrades run in Migrate inside Realm's migration callback, while steps that need the opened
 * database are queued in RegisteredMigrationActions and run only when PerformPostMigrationActions
 * is called afterwards. The Realm property gives the main thread the cached instance and other
 * threads a new instance, and every helper goes through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using NorveNex.Models.Locations;
using Xamarin.Forms;
using Serilog;
using Xamarin.Essentials;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using NorveNex.Models.Utility;
using System.Text;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models;
using NorveNex.Models.Applications;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using NorveNex.UI.LoginMain;
using NorveNex.UI.Utilities;

namespace NorveNex
{
    public static class RealmManager
    {
        /// <summary>
        /// Work queued by Migrate to run after the database is open. The bool says whether
        /// PerformPostMigrationActions may go on to the next entry once this one finishes; false
        /// stops the chain.
        /// </summary>
        static List<(Func<Task>, bool)> RegisteredMigrationActions = new List<(Func<Task>, bool)>();

        /// <summary>
        /// Completed with true once the static constructor has created the main-thread instance, so
        /// code can await startup instead of reaching Realm early.
        /// </summary>
        public static TaskCompletionSource<bool> realmCreationCompleted = new TaskCompletionSource<bool>();

        static readonly string REALM_PATH = "encrypted_realm";
        static readonly string REALM_SIGNATURE_ALIAS = "RealmSignature";
        /// <summary>
        /// Cached signature bytes; null until GetRealmSignature first loads or creates them.
        /// </summary>
        static byte[] _realmSignature = null;

        static Realms.Realm _realm;

        /// <summary>
        /// Returns the per-install signature used in the encryption key. On first use it is read
        /// from SecureStorage as Base64 and cached. If none is stored, a new random one is created
        /// and saved, so later launches rebuild the same key and can still open the encrypted file.
        /// </summary>
        static byte[] GetRealmSignature()
        {
            if(_realmSignature == null)
            {
                // Blocks on the async SecureStorage call because the static constructor path that
                // needs the key is synchronous.
                var signature = SecureStorage.GetAsync(REALM_SIGNATURE_ALIAS).GetAwaiter().GetResult();
                if(signature != null)
                {
                    var signatureBytes = Convert.FromBase64String(signature);

                    _realmSignature = signatureBytes;
                }
                else
                {
                    using (RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider())
                    {
                        // Twenty-four random bytes from a cryptographic generator form the
                        // signature part of the key.
                        var newSignature = new byte[24];
                        RNG.GetBytes(newSignature);

                        _realmSignature = newSignature;

                        var signatureString = Convert.ToBase64String(newSignature);

                        // Persisting the signature is what keeps the derived key the same across
                        // launches.
                        SecureStorage.SetAsync(REALM_SIGNATURE_ALIAS, signatureString).GetAwaiter().GetResult();
                    }
                }
            }

            return _realmSignature;
        }

        /// <summary>
        /// Builds the Realm key as the hardware key, then the 24-byte signature, then 8 zero bytes,
        /// in that order. Realm requires a 64-byte key. Changing the order or the length of any
        /// part gives a different key, which cannot open the existing file.
        /// </summary>
        static byte[] GetRealmEncryptionKey()
        {
            var pad = new byte[8];

            var hardwareEncryptionKey = EncryptionManager.GetEncryptionKey();
            var signature = GetRealmSignature();

            var completeEncryptionKey = hardwareEncryptionKey.Concat(signature).Concat(pad).ToArray();

            return completeEncryptionKey;
        }

        /// <summary>
        /// Realm instances are bound to the thread that opened them. The main thread therefore
        /// shares the cached _realm, while any other thread gets a freshly opened instance on every
        /// access.
        /// </summary>
        public static Realms.Realm Realm
        {
            get
            {
                if (MainThread.IsMainThread)
                    return _realm;
                else
                    return RealmManager.CreateRealm();
            }
            private set
            {
                _realm = value;
            }
        }

        /// <summary>
        /// Runs on the first use of RealmManager. It opens the database, stores it for main-thread
        /// use, and then signals realmCreationCompleted.
        /// </summary>
        static RealmManager()
        {
            Realm = CreateRealm();
            realmCreationCompleted.SetResult(true);
        }

        /// <summary>
        /// Opens the encrypted database, first migrating an unencrypted default-path file if one
        /// exists. Both configurations share the schema version and the Migrate callback, so
        /// opening either file with an older schema runs the same migration. If anything in the try
        /// block throws, both files are deleted and a fresh empty encrypted database is opened, so
        /// a failed open or migration costs all local data rather than stopping startup.
        /// </summary>
        static Realms.Realm CreateRealm()
        {
            // A null path selects Realm's default unencrypted file location.
            var realmConfig = new RealmConfiguration(null)
            {
                SchemaVersion = AppVersionUtilities.GetSchemaVersionNumber(),
                MigrationCallback = (migration, oldSchemaVersion) => 
                {
                    Migrate(migration, oldSchemaVersion);
                }
            };

            var encryptedRealmConfig = new RealmConfiguration(REALM_PATH)
            {
                SchemaVersion = AppVersionUtilities.GetSchemaVersionNumber(),
                MigrationCallback = (migration, oldSchemaVersion) => 
                {
                    Migrate(migration, oldSchemaVersion);
                },
                EncryptionKey = GetRealmEncryptionKey()
            };

            try
            {
                // Legacy case: an unencrypted file at the default path is opened, copied to the
                // encrypted path with the new key if that file is not there yet, and then removed.
                if (RealmExistsAtDefaultPath())
                {
                    var realm = Realm.GetInstance(realmConfig);

                    // Skipping the copy when the encrypted file already exists leaves that file as
                    // it is.
                    if (!RealmExistsAtPath(REALM_PATH))
                    {
                        realm.WriteCopy(encryptedRealmConfig);
                    }

                    // The plain instance must be closed before DeleteRealm, which cannot delete a
                    // file that still has open instances.
                    realm.Dispose();

                    try
                    {
                        // A failed delete is ignored and the encrypted copy is opened anyway. On
                        // the next start the plain file is found again, the copy is skipped, and
                        // the delete is retried.
                        Realm.DeleteRealm(realmConfig);
                    }
                    catch (Exception ex)
                    {
                        //Do nothing
                    }

                    return Realm.GetInstance(encryptedRealmConfig);
                }

                return Realm.GetInstance(encryptedRealmConfig);
            }
            catch
            {
                // Recovery path: both files are removed, the event is logged with the schema
                // version, and a new empty encrypted file is opened. An exception thrown here is
                // not caught and reaches the caller.
                Realm.DeleteRealm(realmConfig);
                Realm.DeleteRealm(encryptedRealmConfig);
                var parameters = new { Date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"), SchemaVersion = encryptedRealmConfig.SchemaVersion.ToString() };
                Log.Information("Deleted Realm because an error occured. Details: {@Details}", parameters);
                return Realm.GetInstance(encryptedRealmConfig);
            }
        }

        /// <summary>
        /// Serialises existence probes, since each probe may create and then delete a file at the
        /// probed path.
        /// </summary>
        static readonly object realmExistenceCheckLock = new object();

        /// <summary>
        /// Probes whether a database file exists at path by opening it with a throwaway 64-byte
        /// key. A successful open means Realm created a new file, which is deleted again, so the
        /// result is false. Any exception is taken as an existing file and yields true.
        /// </summary>
        static bool RealmExistsAtPath(string path)
        {
            lock (realmExistenceCheckLock)
            {
                try
                {
                    var realmConfig = new RealmConfiguration(path);
                    realmConfig.EncryptionKey = new byte[64];
                    Realm.GetInstance(realmConfig).Dispose();
                    Realm.DeleteRealm(realmConfig);
                    return false;
                }
                catch (Exception ex)
                {
                    return true;
                }
            }
        }

        static bool RealmExistsAtDefaultPath()
        {
            return RealmExistsAtPath(null);
        }

        #region Migrations

        /// <summary>
        /// Runs inside Realm's migration callback on the file being upgraded. Each block is guarded
        /// by the old schema version, so an upgrade that skips several versions runs every later
        /// block in order. From version 4, for example, the blocks for below 5, below 6, below 7
        /// and the last three all run. Changes to migration.NewRealm are made directly, while work
        /// that needs the opened database is wrapped in a Func and queued instead.
        /// </summary>
        static void Migrate(Migration migration, ulong oldSchemaVersion)
        {
            var messages = migration.NewRealm.All<NorveNex.Models.Messaging.Message>();
            var patients = migration.NewRealm.All<NorveNex.Models.Patients.Patient>();
            var messagingUsers = migration.NewRealm.All<NorveNex.Models.Messaging.User>();
            var employees = migration.NewRealm.All<NorveNex.Models.Employees.Employee>();
            var accountUser = migration.NewRealm.All<NorveNex.Models.Security.User.AccountUser>();
            var hoursSet = migration.NewRealm.All<NorveNex.Models.Locations.QuantitativeLocationHours>();
            var lastTermsAccepted = migration.NewRealm.All<LastTermsAccepted>().FirstOrDefault();

            var medications = migration.NewRealm.All<NorveNex.Models.Medication.MedicationInformation>();

            #region Schema Version 2 Migrations

            if (oldSchemaVersion < 2)
            {
                // Copied to a list first because messages are removed and added inside the loop,
                // which would change a live query while it is being read.
                var messagesToMigrate = messages.ToList();
                for (int i = 0; i < messagesToMigrate.Count; i++)
                {
                    var message = messagesToMigrate[i];

                    var newMessage = new NorveNex.Models.Messaging.Message()
                    {
                        MessageID = message.MessageID,
                        SourceMessageID = message.SourceMessageID,
                        Body = message.Body,
                        BodyType = message.BodyType,
                        DeliveryMethodType = message.DeliveryMethodType,
                        EncodingType = message.EncodingType,
                        Sender = message.Sender,
                        ExternalReceivedOn = message.ExternalReceivedOn,
                        FileGroupID = message.FileGroupID,
                        ReceivedOnServer = message.ReceivedOnServer,
                        SourceType = message.SourceType,
                        SentOn = message.SentOn,
                        Type = message.Type,
                        SmsMessageID = message.SmsMessageID,
                        StatusType = message.StatusType,
                        TrackDelivery = message.TrackDelivery,
                        TrackReading = message.TrackReading
                    };

                    foreach (var attachment in message.Attachments)
                    {
                        newMessage.Attachments.Add(attachment);
                    }

                    foreach (var messageAboutUser in message.MessageAboutUsers)
                    {
                        newMessage.MessageAboutUsers.Add(messageAboutUser);
                    }

                    foreach (var state in message.StatusHistory)
                    {
                        newMessage.StatusHistory.Add(state);
                    }

                    foreach (var recipient in message.Recipients)
                    {
                        newMessage.Recipients.Add(recipient);
                    }

                    // The old object is removed before the copy is added because Add with update
                    // false throws if an object with the same primary key is still present.
                    migration.NewRealm.Remove(message);
                    migration.NewRealm.Add(newMessage, update: false);
                }

                // Every patient gets PatientHadMessageDeleted reset to false when upgrading from
                // below version 2.
                foreach (var patient in patients)
                {
                    patient.PatientHadMessageDeleted = false;
                }
            }

            #endregion

            #region Schema Version 3 Migrations
            if (oldSchemaVersion < 3)
            {
                foreach (var user in messagingUsers)
                {
                    user.ChangedOn = null;
                }
                foreach (var employee in employees)
                {
                    employee.ChangedOn = null;
                }
            }
            #endregion

            #region Schema Version 4 Migrations

            if (oldSchemaVersion < 4)
            {
                // Patients are rebuilt as new objects and their related lists are copied across.
                // The old patient is removed before the new one is added, for the same primary-key
                // reason as messages.
                foreach (var patient in patients)
                {
                    var newPatient = new NorveNex.Models.Patients.Patient()
                    {
                        PioneerPersonID = patient.PioneerPersonID,
                        DataExchangeIdentifier = patient.DataExchangeIdentifier,
                        NorveNexPatientID = patient.NorveNexPatientID,
                        PatientRecordNumber = patient.PatientRecordNumber,
                        PatientHadMessageDeleted = patient.PatientHadMessageDeleted,
                        RefillCount = patient.RefillCount,
                        TimeOfLastMessageFetch = patient.TimeOfLastMessageFetch,
                        MessagesDownloaded = patient.MessagesDownloaded,
                        DateOfBirth = patient.DateOfBirth,
                        FirstName = patient.FirstName,
                        IsAuthorized = patient.IsAuthorized,
                        IsUser = patient.IsUser,
                        IsLoginAccount = patient.IsLoginAccount,
                        IsPrimaryAccountForLocation = patient.IsPrimaryAccountForLocation,
                        LastName = patient.LastName,
                        MedTotalCount = patient.MedTotalCount,
                        MiddleName = patient.MiddleName,
                        Suffix = patient.Suffix,
                        Salutation = patient.Salutation,
                        SMSEmailAddress = patient.SMSEmailAddress,
                        GlobalUserID = patient.GlobalUserID,
                        QuariDorLocationID = patient.QuariDorLocationID
                    };

                    // Called before Add, so the key is already set when the object is inserted
                    // with update false.
                    newPatient.SetKey();

                    foreach (var medication in patient.Medications)
                    {
                        newPatient.Medications.Add(medication);
                    }

                    foreach (var allergy in patient.Allergies)
                    {
                        newPatient.Allergies.Add(allergy);
                    }

                    foreach (var teamMember in patient.HealthTeamMembers)
                    {
                        newPatient.HealthTeamMembers.Add(teamMember);
                    }

                    foreach (var policy in patient.ThirdPartyPayMethods)
                    {
                        newPatient.ThirdPartyPayMethods.Add(policy);
                    }

                    migration.NewRealm.Remove(patient);
                    migration.NewRealm.Add(newPatient, update: false);
                }
            }

            #endregion

            #region Schema Version 5 Migrations

            if (oldSchemaVersion < 5)
            {
                foreach (var hours in hoursSet)
                {
                    hours.OffsetFromUTC = null;
                }
            }

            #endregion

            #region Schema Version 6 Migrations

            if (oldSchemaVersion < 6)
            {
                foreach (var user in accountUser)
                {
                    user.SMSTermsAcceptanceRequired = false;
                }

                MigrationUtilities.EncryptAllAttachments();
                MigrationUtilities.EncryptAllRxImages();
            }

            #endregion

            #region Schema Version 7 Migrations
            if (oldSchemaVersion < 7)
            {
                var manufacturer = DeviceInfo.Manufacturer;
                var model = DeviceInfo.Model;
                var  platform = Device.RuntimePlatform;
                // Only an upgrade from exactly version 6 on one specific manufacturer, model and
                // Android platform queues this action; every other device skips it.
                if (oldSchemaVersion == 6 && manufacturer == "Google" && model == "Pixel 3a" && platform == "Android")
                {
                    // Deferred so that it runs later against the opened database through All<T>,
                    // not inside the migration.
                    var migrationAction = new Func<System.Threading.Tasks.Task>(() => 
                    {
                        if (NorveNex.Models.AccountManager.UserIsLoggedIn)
                        {
                            var currentTermsAccepted = All<LastTermsAccepted>().FirstOrDefault();
                            // The user is logged out only when they are logged in and the stored
                            // LastSMSTermsAcceptedID is 1; otherwise the action does nothing.
                            if(currentTermsAccepted != null && currentTermsAccepted?.LastSMSTermsAcceptedID == 1)
                            {
                                // Logout and navigation are posted to the main thread. The
                                // username is read before PerformLogoutDataOps so the login page
                                // can be given it. The action returns a completed task without
                                // waiting for this block.
                                Device.BeginInvokeOnMainThread(async () => {
                                   //Wipe all data when logging out
                                    var username = All<AccountUser>().FirstOrDefault()?.UserName;
                                    NorveNex.Models.AccountManager.PerformLogoutDataOps();

                                    // after logout, go back to login page
                                    await ContentPageUtilities.WipeStackAndPopToPage(new Login(username));
                                    await App.Current.MainPage.DisplayAlert(AppResources.Pixel3a_Msg_Title, AppResources.Pixel3a_Msg_Body, AppResources.Okay);
                                });
                           
                                var parameters = new { Date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt") };
                                Log.Information("Pixel 3a: User was Logged out for SMS Terms re-acceptance. Details: {@Details}", parameters);
                            }
                        }
                        return System.Threading.Tasks.Task.CompletedTask;
                    });

                    // Queued with false, so PerformPostMigrationActions stops after running it and
                    // any later queued action does not run.
                    RegisteredMigrationActions.Add((migrationAction, false));
                }
            }
            #endregion

            #region Schema Version 5001090 Migrations

            if (oldSchemaVersion < 5001090)
            {
                // For a logged-in user, this deletes the stored messages of each patient whose
                // DataExchangeIdentifier matches a non-primary login location. It marks those
                // patients as having had messages deleted and resets TimeOfLastMessageFetch to
                // 1970-01-01, then sends the device status and notification enrolment requests.
                var task = new Func<Task>(async () => 
                {
                    if (AccountManager.UserIsLoggedIn)
                    {
                        // ToList snapshots both queries before Remove and Write change the data
                        // they come from.
                        foreach (var location in All<Location>().ToList().Where(l => !l.IsLoginPrimaryLocation).ToList())
                        {
                            foreach (var patient in All<NorveNex.Models.Patients.Patient>().ToList().Where(p => p.DataExchangeIdentifier == location.DataExchangeIdentifier).ToList())
                            {
                                if (patient.Messages.Count > 0)
                                {
                                    Remove(patient.Messages.ToList());

                                    Write(() =>
                                    {
                                        patient.PatientHadMessageDeleted = true;
                                        patient.TimeOfLastMessageFetch = new DateTimeOffset(new DateTime(1970, 1, 1));
                                    });
                                }
                            }
                        }

                        await NorveNex.Models.Device.UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(true);
                        await EnrollNotificationRequest.EnrollNotifications();
                    }
                });
                // Also queued with false, so nothing queued after it runs in the same
                // PerformPostMigrationActions call.
                RegisteredMigrationActions.Add((task, false));
            }

            #endregion

            #region Schema Version 5002040 Migrations

            // Unlike the earlier blocks, this one uses <=, so a file already at 5002040 also runs
            // it.
            if(oldSchemaVersion <= 5002040)
            {
                var task = new Func<Task>(async () => 
                {
                    try
                    {
                        // Passing false makes RemoveAll<T> open its own write transaction.
                        // Failures are logged with device and schema details and are not rethrown.
                        RemoveAll<QuantitativeLocationHours>(false);
                        await Task.Run(() => { });
                    }
                    catch(Exception ex)
                    {
                        var exception = new Exception("Failed to remove all QuantitativeLocationHours");
                        var parameters = new
                        {
                            Message = ex.Message ?? "message was null",
                            Date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"),
                            SchemaVersion = AppVersionUtilities.GetSchemaVersionNumber().ToString() ?? "none",
                            DeviceVersion = DeviceInfo.VersionString ?? "none",
                            StackTrace = ex.StackTrace ?? "none"
                        };
                        Log.Error(exception, "Unexpected exception with 5002040 Realm Migration: {@Details}", parameters);
                    }
                });
                // Queued with true, so the chain continues past this entry.
                RegisteredMigrationActions.Add((task, true));
            }

            #endregion

            #region Schema Version 50020100 Migrations

            // Removes every object of the Vaccine class by name inside the migration. A failure is
            // logged and written to the console but does not abort the rest of the migration.
            if (oldSchemaVersion <= 50020100)
            {
                try
                {
                    migration.NewRealm.RemoveAll("Vaccine");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RemoveAll Vaccine Failed, {Message}, {InnerException}", ex?.Message, ex?.InnerException?.Message);
                    Console.WriteLine("Exception Thrown while removing all vaccines. Exception = " + ex?.Message);
                }
            }

            #endregion
        }

        /// <summary>
        /// Runs the queued actions in registration order, awaiting each one, and stops right after
        /// the first whose flag is false. For example, with [(A,false),(B,true)] only A runs. The
        /// queue is then replaced with an empty list whether or not every entry ran. As an async
        /// void method it cannot be awaited, so callers get no signal when it finishes.
        /// </summary>
        public static async void PerformPostMigrationActions()
        {
            foreach (var action in RegisteredMigrationActions)
            {
                await action.Item1?.Invoke();
                if(action.Item2 == false)
                {
                    break;
                }
            }

            RegisteredMigrationActions = new List<(Func<Task>, bool)>();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Realm does not allow a Write inside another write transaction, so when one is already
        /// open the action runs directly in it.
        /// </summary>
        public static void Write(Action action)
        {
            if (Realm.IsInTransaction)
            {
                action();
                return;
            }

            Realm.Write(action);
        }

        public static T Find<T>(string primaryKey) where T : RealmObject
        {
            return RealmManager.Realm.Find<T>(primaryKey);
        }

        public static IQueryable<T> All<T>() where T : RealmObject
        {
            return RealmManager.Realm.All<T>();
        }

        /// <summary>
        /// Adds obj, or overwrites the stored object with the same primary key, and joins an open
        /// transaction if there is one.
        /// </summary>
        public static void AddOrUpdate<T>(T obj) where T : RealmObject
        {
            var isInTransaction = Realm.IsInTransaction;

            if (isInTransaction)
            {
                Realm.Add(obj, update: true);
            }
            else
            {
                Realm.Write(() =>
                {
                    Realm.Add(obj, update: true);
                });
            }
        }

        /// <summary>
        /// A null list is ignored. Unlike the single-object overload, this one does not check
        /// Realm.IsInTransaction. Callers already inside a write must pass inWriteTransaction as
        /// true, or the nested Write fails.
        /// </summary>
        public static void AddOrUpdate<T>(IEnumerable<T> list, bool inWriteTransaction = false) where T : RealmObject
        {
            if (list == null)
                return;

            if (inWriteTransaction)
            {
                foreach (var obj in list)
                {
                    Realm.Add(obj, update: true);
                }
            }
            else
            {
                Realm.Write(() =>
                {
                    foreach (var obj in list)
                    {
                        Realm.Add(obj, update: true);
                    }
                });
            }
        }

        public static void Remove<T>(T obj) where T : RealmObject
        {
            var isInTransaction = Realm.IsInTransaction;

            if (isInTransaction)
            {
                Realm.Remove(obj);
            }
            else
            {
                Realm.Write(() =>
                {
                    Realm.Remove(obj);
                });
            }
        }

        /// <summary>
        /// Same transaction rule as the list overload of AddOrUpdate: inWriteTransaction must be
        /// true when a write is already open.
        /// </summary>
        public static void Remove<T>(IEnumerable<T> list, bool inWriteTransaction = false) where T : RealmObject
        {
            if (inWriteTransaction)
            {
                foreach (var obj in list)
                {
                    Realm.Remove(obj);
                }
            }
            else
            {
                Realm.Write(() =>
                {
                    foreach (var obj in list)
                    {
                        Realm.Remove(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Same transaction rule: pass true only when already inside a write, false to have one
        /// opened here.
        /// </summary>
        public static void RemoveAll<T>(bool inWriteTransaction = false) where T : RealmObject
        {
            if (inWriteTransaction)
            {
                Realm.RemoveAll<T>();
            }
            else
            {
                Realm.Write(() =>
                {
                    Realm.RemoveAll<T>();
                });
            }
        }

        /// <summary>
        /// Type names paired with a clone function; RegisterTypeForRemovalPrevention fills it and
        /// RemoveAll reads it.
        /// </summary>
        static readonly List<(string, Func<RealmObject, RealmObject>)> typesWithRemovalPrevention = new List<(string, Func<RealmObject, RealmObject>)>();

        /// <summary>
        /// Clears the whole database in one transaction. Unless removeEverything is true, objects
        /// of registered types are cloned first and the clones are added back after the wipe, so
        /// those types survive. The cloning must happen before RemoveAll, because the originals can
        /// no longer be read once they are deleted.
        /// </summary>
        public static void RemoveAll(bool removeEverything = false)
        {
            var objsToReinsert = new List<RealmObject>();

            if (!removeEverything)
            {
                foreach (var type in typesWithRemovalPrevention)
                {
                    var typeName = type.Item1;
                    var cloneMethod = type.Item2;

                    // Looked up by class name because the registry stores names rather than types.
                    var objs = Realm.All(typeName) as IQueryable<RealmObject>;

                    foreach (var obj in objs)
                    {
                        objsToReinsert.Add(cloneMethod(obj));
                    }
                }
            }

            if (Realm.IsInTransaction)
            {
                Realm.RemoveAll();
                foreach (var obj in objsToReinsert)
                    Realm.Add(obj);
            }
            else
            {
                Realm.Write(() =>
                {
                    Realm.RemoveAll();
                    foreach (var obj in objsToReinsert)
                        Realm.Add(obj);
                });
            }
        }

        /// <summary>
        /// Registers T so that RemoveAll keeps its objects. Each call appends a new entry. The
        /// clone is a JSON round trip into a new, unmanaged T, which can be added after the
        /// originals are gone.
        /// </summary>
        public static void RegisterTypeForRemovalPrevention<T>() where T : RealmObject
        {
            var type = typeof(T);

            typesWithRemovalPrevention.Add((type.Name, CloneObj));

            RealmObject CloneObj(RealmObject old)
            {
                var serializedObj = JsonConvert.SerializeObject(old);
                var cloneObj = JsonConvert.DeserializeObject<T>(serializedObj);

                return cloneObj;
            }
        }

        #endregion
    }
}
