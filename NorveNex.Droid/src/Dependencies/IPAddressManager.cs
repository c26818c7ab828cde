using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using NorveNex.DependencyServices;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>The phone's own IPv4 address on the network it is connected to (Wi-Fi or mobile), or null when it has none.</summary>
    public class IPAddressManager : IIPAddressManager
    {
        public string GetIPAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        }
    }
}
