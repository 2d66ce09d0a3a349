// Stand-in for WMI's System.Management (Mono does not implement it): holds only what the AC30
// Scope calls, and answers Win32_NetworkAdapterConfiguration from this machine's own interfaces.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    /// <summary>
    /// One row: its properties by name.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    /// <summary>
    /// One row of a WMI class.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties)
            : base(properties)
        {
        }
    }

    /// <summary>
    /// Win32_NetworkAdapterConfiguration: one row per network interface of this machine, with
    /// IPEnabled, IPAddress and IPSubnet (IPv4 and IPv6 entries, like WMI: a mask for IPv4, a
    /// prefix length for IPv6), Description and MacAddress ("00:11:22:33:44:55").
    /// </summary>
    internal static class NetworkAdapterConfiguration
    {
        public const string ClassName = "Win32_NetworkAdapterConfiguration";

        public static List<ManagementObject> GetRows()
        {
            var rows = new List<ManagementObject>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                List<UnicastIPAddressInformation> addresses = adapter.GetIPProperties().UnicastAddresses.ToList();
                var properties = new Dictionary<string, object>
                {
                    { "IPEnabled", adapter.OperationalStatus != OperationalStatus.Down && addresses.Count > 0 },
                    { "IPAddress", addresses.Select(a => a.Address.ToString()).ToArray() },
                    { "IPSubnet", addresses.Select(SubnetOf).ToArray() },
                    { "Description", adapter.Description },
                    { "MacAddress", string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))) },
                };
                rows.Add(new ManagementObject(properties));
            }
            return rows;
        }

        private static string SubnetOf(UnicastIPAddressInformation address)
        {
            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address.IPv4Mask.ToString();
            }
            return PrefixLengthOf(address);
        }

        /// <summary>
        /// An IPv6 address's prefix length. Mono does not implement PrefixLength; there Linux's
        /// list of IPv6 addresses (/proc/net/if_inet6: address, index, prefix length in hex, ...)
        /// gives it.
        /// </summary>
        private static string PrefixLengthOf(UnicastIPAddressInformation address)
        {
            try
            {
                return address.PrefixLength.ToString();
            }
            catch (NotImplementedException)
            {
                const string inet6List = "/proc/net/if_inet6";
                string hex = string.Concat(address.Address.GetAddressBytes().Select(b => b.ToString("x2")));
                string line = File.Exists(inet6List) ? File.ReadLines(inet6List).FirstOrDefault(l => l.StartsWith(hex)) : null;
                return line == null ? string.Empty : Convert.ToInt32(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2], 16).ToString();
            }
        }
    }
}
