/*
 * Gives static access to the locally stored Location records and to the primary location held by
 * the current user session. Reads go through RealmManager, and GetAllLocationsAsync falls back to
 * a settings request only when the store is empty, then reads the store again, so it relies on
 * that request saving the locations. Adding and removing write inside Realm transactions and then
 * report device status; removal also unenrolls notifications and deletes the location's hours
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models.Device;
using NorveNex.Models.Patients.Profile;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models.Settings;
using Serilog;
using Xamarin.Forms;

namespace NorveNex.Models.Locations
{
    public class LocationManager
    {
        public static Location GetPrimaryLocation()
        {
            UserSession session = UserSession.GetUserSession();
            // The primary location is looked up by primary key using the session's
            // AuthenticationLocationID; with no session the result is null.
            return session != null ? RealmManager.Realm.Find<Location>(session.AuthenticationLocationID) : null;
        }

        public async static Task<List<Location>> GetAdditionalLocationsAsync()
        {
            var allLocations = await GetAllLocationsAsync(shouldDisplayErrorAlert: false, shouldShowLoadingDialog: true);
            // Remove matches by equality, so if the primary is null or not in the list the list is
            // unchanged; a null list from a failed load passes through as null.
            allLocations?.Remove(GetPrimaryLocation());
            return allLocations;
        }

        public async static Task<List<Location>> GetAllLocationsAsync(bool shouldDisplayErrorAlert, bool shouldShowLoadingDialog, Action<string> onError = null)
        {
            var realmLocations = RealmManager.All<Location>();

            // Any stored location short-circuits the method, so there is no request and no loading
            // screen once locations are cached.
            if (realmLocations.Count() > 0)
                return realmLocations.ToList();

            // Both a session and a session token are needed; without either the method returns
            // null and makes no request.
            if (UserSession.GetUserSession() != null && UserSession.GetSessionToken() != null)
            {
                if (shouldShowLoadingDialog) await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Loading Locations...", null, null);

                // A new default CancellationToken can never be cancelled, so this request runs to
                // completion.
                var response = await SettingsRequest.Settings(new System.Threading.CancellationToken());

                // The loading screen is hidden before the error check, so it closes for both
                // successful and failed responses.
                if (shouldShowLoadingDialog) await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (response.IsError)
                {
                    if (shouldDisplayErrorAlert)
                        await Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert("Error", response.ErrorMessage, "Cancel");
                    onError?.Invoke(response.ErrorMessage);
                    return null;
                }

                // The response body is not used; the result is whatever the store holds after the
                // request, which may be an empty list.
                return RealmManager.All<Location>().ToList();
            }

            return null;
        }

        public static Task<List<Location>> GetAllLocationsAsync()
        {
            return GetAllLocationsAsync(shouldDisplayErrorAlert: false, shouldShowLoadingDialog: false);
        }

        /// <summary>
        /// Synchronous and store-only: this never makes a request and returns an empty list when
        /// nothing is stored.
        /// </summary>
        public static List<Location> GetAllLocations()
        {
            var realmLocations = RealmManager.All<Location>();
            return realmLocations.ToList();
        }

        public static List<string> GetAllLocationsDEIs()
        {
            List<string> dei = new List<string>();

            foreach (Location loc in RealmManager.All<Location>().ToList())
            {
                dei.Add(loc.DataExchangeIdentifier);
            }

            return dei;
        }

        public static Location GetLocationWithQuariDorLocationID(string QuariDorLocationID)
        {
            if (QuariDorLocationID == null)
                return null;

            foreach (Location location in RealmManager.Realm.All<Location>())
            {
                // Case-insensitive linear scan that returns the first match.
                if (location.QuariDorLocationID.Equals(QuariDorLocationID, StringComparison.OrdinalIgnoreCase))
                    return location;
            }

            return null;
        }

        public static Location GetLocationWithDataExchangeIdentifier(string dei)
        {
            try
            {
                // First throws when no location matches; the catch logs that and returns null
                // instead, so a missing or null dei yields null.
                return RealmManager.Realm.All<Location>().ToList().First(l => dei == l.DataExchangeIdentifier);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetLocationWithDataExchangeIdentifier failed on LocationManager");
                Console.WriteLine(e);
                return null;
            }
        }

        public static void SetPrimaryLocation(Location NewPrimaryLocation)
        {
            Action setter = () => {
                GetLocationWithQuariDorLocationID(NewPrimaryLocation.QuariDorLocationID);
                UserSession.GetUserSession().AuthenticationLocationID = NewPrimaryLocation.QuariDorLocationID;
            };

            // Realm does not allow nested write transactions, so when a transaction is already
            // open the setter runs inside it; otherwise it gets its own Write.
            if (RealmManager.Realm.IsInTransaction)
            {
                setter();
            }
            else
            {
                RealmManager.Write(() => setter());
            }
        }

        public static void RemoveLocation(Location LocationToRemove)
        {
            // Notifications are unenrolled first, while the location is still in the store.
            UnenrollNotificationRequest.UnenrollNotificationsFor(LocationToRemove);

            // The hours are copied into a plain list beforehand because the location's related
            // list cannot be read once the location is deleted.
            var LocationHoursToRemove = LocationToRemove.LocationHours.ToList();

            RealmManager.Write(() => {
                // The deletion only happens if a location with the same ID is still stored;
                // otherwise the transaction changes nothing.
                if (GetLocationWithQuariDorLocationID(LocationToRemove.QuariDorLocationID) != null)
                {
                    RealmManager.Remove(LocationToRemove);
                    foreach (LocationHoursDescription hours in LocationHoursToRemove)
                    {
                        RealmManager.Remove(hours);
                    }
                }
            });

            UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);
        }

        public static void AddLocation(Location NewLocation)
        {
            ProfileInfoManager.DownloadProfileInfo(new System.Threading.CancellationToken());

            RealmManager.Realm.Write(() =>
            {
                // Passing true updates an existing object with the same primary key instead of
                // failing on the duplicate.
                RealmManager.Realm.Add(NewLocation, true);
            });

            UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);
        }

        public static void RemoveLocationImages()
        {
            try
            {
                // Deletes the location image folder in Documents storage; any failure is logged at
                // debug level and swallowed.
                FileHandler.DeleteFolder(NorveNex.Models.Locations.Location.LOCATION_IMAGE_BASE_DIR, FileHandler.FileLocation.Documents, true);
            }
            catch (Exception e)
            {
                Log.Debug(e, "Removing Images failed with error: {Message}", e.Message);
                Console.WriteLine("Removing Images failed with error:  " + e.Message);
            }
        }

        // Locations whose messaging goes through Lorriria, and those using the legacy messaging service
        public static bool AtLeastOneLorriria() => GetAllLocations().Any(l => l.HasLorriria);

        /// <summary>
        /// Both this and AtLeastOneLorriria return false when no locations are stored.
        /// </summary>
        public static bool AtLeastOneLegacyMessaging() => GetAllLocations().Any(l => !l.HasLorriria);

        public static int GetAllPatientsCount()
        {
            var count = 0;
            var locations = GetAllLocations();

            if (locations?.Count > 0)
            {
                foreach (Location location in locations)
                {
                    // A location with null Persons counts as zero; for example, locations with 3
                    // persons and null Persons give 3.
                    count += location.Persons?.Count() ?? 0;
                }
            }

            return count;
        }
    }
}
