// Stand-in for Crestron's SDK (Crestron.SimplSharp.CrestronEthernetHelper): reads this machine's network adapters.
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp
{
    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS }

        /// <summary>GET_MAC_ADDRESS: the MAC of the adapter-th network adapter that has one, as "xx:xx:xx:xx:xx:xx".</summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            var bytes = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(b => b.Length == 6)
                .ElementAtOrDefault(adapter) ?? new byte[6];
            return string.Join(":", bytes.Select(b => b.ToString("x2")));
        }
    }
}
