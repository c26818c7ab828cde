/*
 * Contract for reading and storing a device identifier string.
 */
namespace NorveNex.Models.Device
{
    public interface IDeviceIDService
    {
        string GetDeviceID();
        void SetDeviceID(string deviceID);
    }
}
