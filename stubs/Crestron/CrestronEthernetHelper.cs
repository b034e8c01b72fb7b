// Stand-in for Crestron's SDK (Crestron.SimplSharp.CrestronEthernetHelper): reads this machine's network adapters.
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp
{
    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS, GET_CURRENT_IP_ADDRESS }

        /// <summary>GET_MAC_ADDRESS: the MAC of the adapter-th network adapter that has one, as "xx:xx:xx:xx:xx:xx";
        /// GET_CURRENT_IP_ADDRESS: the first IPv4 address of the adapter-th network adapter that has one.</summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            if (parameter == ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS)
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => a.Address).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Take(1))
                    .ElementAtOrDefault(adapter)?.ToString() ?? "";
            var bytes = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(b => b.Length == 6)
                .ElementAtOrDefault(adapter) ?? new byte[6];
            return string.Join(":", bytes.Select(b => b.ToString("x2")));
        }
    }
}
