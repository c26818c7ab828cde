/*
 * Contract for opening the device's settings.
 */
namespace NorveNex.Models.Device
{
    public interface IDeviceUtilities
	{
		void GoToDeviceSettings();
	}
}
