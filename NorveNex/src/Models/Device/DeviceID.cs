/*
 * Keeps one generated GUID as the device identifier. On Android it is stored in Realm. On other
 * platforms it goes through the platform IDeviceIDService, and Realm is read only when the service
 * has nothing. GetDeviceID makes and saves a new GUID when no value is found, so later calls
 * return the same one.
 */
using System;
using Realms;
using Xamarin.Forms;
using System.Linq;

namespace NorveNex.Models.Device
{
    [Preserve(AllMembers = true)]
    public class DeviceID : RealmObject
    {
        [WovenProperty]
        [Preserve]
        public String GUIDString { get; set; }
        
        public static void SaveDeviceID(DeviceID deviceID)
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                RealmManager.Write(() =>
                {
                    // Clearing before adding, in the same write, leaves at most one DeviceID row,
                    // so FirstOrDefault in GetDeviceID finds the saved one.
                    RealmManager.RemoveAll<DeviceID>();
                    RealmManager.AddOrUpdate(deviceID);
                });
            }
            else
            {
                DependencyService.Get<IDeviceIDService>().SetDeviceID(deviceID.GUIDString);
            }
        }
        
        public static string GetDeviceID()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {

                var deviceId = RealmManager.All<DeviceID>().FirstOrDefault();
                // A row whose GUIDString is null counts as no row: a fresh GUID is made and
                // replaces it.
                if(deviceId != null && deviceId.GUIDString != null)
                {
                    return deviceId.GUIDString;
                }

                string uuid = Guid.NewGuid().ToString();
                SaveDeviceID(new DeviceID { GUIDString = uuid });
                return uuid;
            }
            else
            {
                var deviceUUID = DependencyService.Get<IDeviceIDService>().GetDeviceID();
                if(deviceUUID != null)
                    return deviceUUID;
                // A Realm copy is pushed into the service below, so later calls return from the
                // service branch.
                var storedDeviceId = RealmManager.All<DeviceID>().FirstOrDefault();
                string guid;
                if(storedDeviceId == null)
                    guid = Guid.NewGuid().ToString();
                else
                    guid = storedDeviceId.GUIDString;
                DependencyService.Get<IDeviceIDService>().SetDeviceID(guid);
                return guid;
            }
        }
    }
}
