using System.Net.Http;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests;
using Mobile.XamarinLib.LocalAuthentication;
using NorveNex.DependencyServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Serilog;
using NorveNex.Models.Headers;
using Mobile.XamarinLib.DevicePermissions;
using System.Threading.Tasks;
using NorveNex.Models.Utility;

namespace NorveNex.Models.Device
{
    public class UpdateDeviceStatusInfoResponse : BaseResponse
    {
        // Did we successfully sync with the server?
        public bool Successful { get; set; }

        // Did we get an APN token back from the server?
        public bool HasNotificationToken { get; set; }

        // Time of the update that was done over
        public DateTimeOffset TimeOfLastUpdate { get; set; }
    }

    public class UpdateDeviceStatusInfoRequest : ServiceRequest
    { 
        // 24 Hours
        private const int REFRESH_TIME = 24;

        public override string Url => MessagingNorveNex.BaseUrl + "/UpdateDeviceStatusInformation";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.SharedKey).Headers;

        // Send informations about the device to the server
        public static async Task<UpdateDeviceStatusInfoResponse> UpdateDeviceStatusInfo(bool loggingOut = false)
        {
            try
            {
                // DataExchangeIDs and person IDs are now on the list
                string migratedPrimaryPersonID = RealmManager.All<LatestVersionInfo>().FirstOrDefault()?.MigratedPrimaryPersonID;
                var patientLocationList = new List<object>();
                foreach(Locations.Location location in RealmManager.All<Locations.Location>())
                {
                    var patient = await Patient.GetPrimaryPatient(location?.QuariDorLocationID);
                    patientLocationList.Add(new
                    {
                        DataExchangeID = location?.DataExchangeIdentifier,
                        PioneerPersonID = patient?.PioneerPersonID,
                        OldPioneerPersonID = location?.PioneerPersonID == migratedPrimaryPersonID ? migratedPrimaryPersonID : null
                    });
                }

                var authenticationType = await Mobile.XamarinLib.LocalAuthentication.Authentication.GetAuthenticationTypeAsync();
                int loginType = 1;
                switch (authenticationType)
                {
                    case Mobile.XamarinLib.LocalAuthentication.AuthenticationType.Face:
                        loginType = 3;
                        break;
                    case Mobile.XamarinLib.LocalAuthentication.AuthenticationType.Fingerprint:
                        loginType = 2;
                        break;
                    default:
                    case Mobile.XamarinLib.LocalAuthentication.AuthenticationType.None:
                        loginType = 1;
                        break;
                }

                UserSession userSession;
                var deviceStatus = new
                {
                    DeviceID = (userSession = UserSession.GetUserSession())?.DeviceID,
                    IsLoggingOut = loggingOut,
                    CameraStatus = DependencyService.Get<IPermissions>().CameraStatus,
                    PhotoLibraryStatus = DependencyService.Get<IPermissions>().PhotoStatus,
                    NotificationStatus = DependencyService.Get<IPermissions>().NotificationStatus == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted ? 2 : 1,
                    // Login Type, 1 = No 2 = Finger print, 3 = Iris, 4 = Passcode only
                    LoginType = loginType,
                    // When the device addresses were sent
                    DateTimeLastRecorded = DateTime.Now,
                    LocationPermission = await Mobile.XamarinLib.DevicePermissions.Permissions.CheckPermission(Mobile.XamarinLib.DevicePermissions.Permission.Location),
                    // List of lists containing data exchange id, person id, and a migration id (if this person id is from a migrated profile)
                    PatientLocation = patientLocationList
                };
                
                return await ServiceRequestHandler.MakeServiceCall<UpdateDeviceStatusInfoResponse>(new UpdateDeviceStatusInfoRequest(), deviceStatus);
            }
            catch(Exception ex)
            {
                // Log some additional information about the current state of the app, to see if this could be a transient occasional issue
                var latestVersionInfo = RealmManager.All<LatestVersionInfo>().FirstOrDefault();
                var additionalDetail = new 
                { 
                    LoginDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"), 
                    SchemaVersion = AppVersionUtilities.GetSchemaVersionNumber().ToString(),  
                    DeviceType = DeviceInfo.Platform.ToString(), 
                    OSVersion = DeviceInfo.VersionString, 
                    LoggingOut = loggingOut.ToString(), 
                    StackTrace = ex.StackTrace, 
                    LatestVersionInfoNullError = (latestVersionInfo == null).ToString() 
                };
                Log.Error(ex, "Unexpected exception with UpdateDeviceStatusInfo, {@Details}", additionalDetail);
                return new UpdateDeviceStatusInfoResponse
                {
                    ErrorTextAdditional = AppResources.Errors_UpdateDeviceStatusInfo
                };
            }
        }

        // This is called from the app lifecycle to send this information to the server in the event that it didn't get the chance to do it when the users

        public static async Task<UpdateDeviceStatusInfoResponse> RefreshDeviceStatusInfo()
        {
            // What was the last time we refreshed device status information?

            var previousDeviceUpdate = RealmManager.All<DeviceStatusUpdate>().FirstOrDefault();
            var lastUpdate = previousDeviceUpdate?.TimeOfLastUpdate;

            // How long ago has it been since we last refreshed
            TimeSpan? timeSinceUpdate = DateTimeOffset.Now - lastUpdate;
            var maxTime = TimeSpan.FromHours(REFRESH_TIME);

            // If the time since the last update is greater than the max time,
            // make the request and update the time of last update.
            // If there hasn't been any previous updates, make the request.
            if((timeSinceUpdate > maxTime) || (lastUpdate == null))
            {
                // 1. Perform the update
                var response = await UpdateDeviceStatusInfo(false);

                // 2. Set the current time as the update time
                var update = new DeviceStatusUpdate
                {
                    TimeOfLastUpdate = DateTimeOffset.Now
                };

                // 3. Delete the old objects and save the new one
                if (response?.Successful == true)
                RealmManager.Write(() =>
                {
                    RealmManager.RemoveAll<DeviceStatusUpdate>(false);
                    RealmManager.AddOrUpdate(update);
                });

                return response;
            }

            return null;
        }

        // Used to save the time of the last update to the database
        [Preserve(AllMembers = true)]
        private class DeviceStatusUpdate : RealmObject
        {
            [WovenProperty]
            [Preserve]
            public DateTimeOffset TimeOfLastUpdate { get; set; }
        }
    }
}
