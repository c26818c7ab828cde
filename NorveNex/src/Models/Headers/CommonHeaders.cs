using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Device;

namespace NorveNex.Models.Headers
{
    public class CommonHeaders
    {
        // These are CommonHeaders that are required and not dynamic. They are global, specific to the application as opposed to a Device or User
        // This is why they are static. HOWEVER! Caution goes a long way. Be very careful when setting non-global info into these headers.
        private static Dictionary<HeadersEnum, (string header, string data)> Headers;

        static CommonHeaders()
        {
            Headers = new Dictionary<HeadersEnum, (string, string)>();
            var deviceInfo = DeviceInformation.Instance;
            Headers = new Dictionary<HeadersEnum, (string header, string data)>
            {
                {HeadersEnum.portalid, (nameof(HeadersEnum.portalid), deviceInfo.PortalID)},
                {HeadersEnum.prxdevicename, ("evvorio-device.name", deviceInfo.DeviceName)},
                {HeadersEnum.prxdevicemodel, ("evvorio-device.model", deviceInfo.DeviceModel)},
                {HeadersEnum.prxdeviceid, ("evvorio-device.id", DeviceID.GetDeviceID())},
                {HeadersEnum.prxdevicesystemname, ("evvorio-device.system.name", deviceInfo.DeviceSystemName)},
                {HeadersEnum.prxappversion, ("evvorio-app.version", deviceInfo.ApplicationVersion)},
                {HeadersEnum.prxdevicesystemversion, ("evvorio-device.system.version", deviceInfo.DeviceSystemVersion)},
                {HeadersEnum.prxdevicetype, ("evvorio-device.type", deviceInfo.DeviceType.ToString())}
            };
        }

        //This enum defines keys so that we can selectively decide which headers to include in our dictionary that we return to ConsolidatedViewHeaders.cs to use.
        public enum HeadersEnum
        {
            portalid,
            prxdevicename,
            prxdevicemodel,
            prxdeviceid,
            prxdevicesystemname,
            prxappversion,
            prxdevicesystemversion,
            prxdevicetype
        }

        public static Dictionary<string, string> ReturnCommonHeaders(List<HeadersEnum> headerKeys)
        {
            var validHeaders = new Dictionary<string, string>();
            foreach (var key in headerKeys)
            {
                var keyValueHeaderTuple = Headers.ToList().Where(h => h.Key == key).First();
                validHeaders.Add(keyValueHeaderTuple.Value.header, keyValueHeaderTuple.Value.data);
            }

            return validHeaders;
        }
    }
}
