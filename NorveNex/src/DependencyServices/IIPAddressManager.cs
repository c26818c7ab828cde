/*
 * Contract returning the device IP address as a string, with no arguments.
 */
namespace NorveNex.DependencyServices
{
    public interface IIPAddressManager
    {
        string GetIPAddress();
    }
}
