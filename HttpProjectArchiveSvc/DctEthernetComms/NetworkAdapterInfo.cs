/*
 * Queries WMI for IP-enabled network adapters and reports each one, either as a block of text or
 * as a list of INetworkAdapter objects. Both enumerators pass the multi-valued IPAddress and
 * IPSubnet arrays through GetIPv4AddressFromArray, which keeps only the first IPv4 entry.
 */
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ProjectArchiveSvc;
using System;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    public class NetworkAdapterInfo 
    {
        /// <summary>
        /// WMI property names, used as indexers on each ManagementObject.
        /// </summary>
        public const string IP_Enabled = "IPEnabled";
        public const string IP_Address = "IPAddress";
        public const string IP_Subnet = "IPSubnet";
        public const string DNSHostName = "DNSHostName";
        public const string DNSDomain = "DNSDomain";

        public static string EnumerateAllNetworkAdapters()
        {
            // Selecting only the properties read below keeps each returned object small.
            var searcher = new ManagementObjectSearcher("SELECT IPAddress,IPEnabled,Description,IPSubnet,MacAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled='True'");
            var collection = searcher.Get();
            // Stays empty when no adapter matches the query.
            string NICs = string.Empty;
            foreach (ManagementObject mo in collection)
            {
                if (Convert.ToBoolean(mo[IP_Enabled]))
                {
                    // Each adapter adds five lines: description, IPv4 address, IPv4 subnet, MAC,
                    // and a blank separator line.
                    NICs += mo["Description"] + Environment.NewLine;
                    NICs += GetIPv4AddressFromArray((string[])mo[IP_Address]) + Environment.NewLine;
                    NICs += GetIPv4AddressFromArray((string[])mo[IP_Subnet]) + Environment.NewLine;
                    NICs += mo["MacAddress"] + Environment.NewLine;
                    NICs += Environment.NewLine;
                }
            }
            // The collection and searcher are disposed only after the loop has finished reading
            // every object.
            collection.Dispose();
            searcher.Dispose();

            return NICs;
        }

        public static List<INetworkAdapter> EnumerateAllNetworkAdaptersAsList()
        {
            List<INetworkAdapter> networkAdapterList = new List<INetworkAdapter>();
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled='True'");
            var collection = searcher.Get();
            foreach (ManagementObject mo in collection)
            {
                if (Convert.ToBoolean(mo[IP_Enabled]))
                {
                    INetworkAdapter tmpNetAdapter = new NetworkAdapter();
                    // IPAddress.TryParse sets its out value to null on failure, so these None
                    // values are overwritten. An adapter with no IPv4 entry ends up with a null
                    // IpAddress or Subnet.
                    IPAddress tmpIpAddress = System.Net.IPAddress.None;
                    IPAddress tmpSubnet = IPAddress.None;
                    IPAddress.TryParse(GetIPv4AddressFromArray((string[])mo[IP_Address]), out tmpIpAddress);
                    IPAddress.TryParse(GetIPv4AddressFromArray((string[])mo[IP_Subnet]), out tmpSubnet);
                    tmpNetAdapter.IpAddress = tmpIpAddress;
                    tmpNetAdapter.Subnet = tmpSubnet;
                    tmpNetAdapter.MacId = mo["MacAddress"].ToString();
                    tmpNetAdapter.Name = mo["Description"].ToString();
                    // Lower-casing makes the match case-insensitive, so "Hyper-V Virtual Ethernet
                    // Adapter" is left out.
                    if (!tmpNetAdapter.Name.ToLower().Contains("virtual")) // Hide all virtual adapters
                    {
                        networkAdapterList.Add(tmpNetAdapter);
                    }
                }
            }
            collection.Dispose();
            searcher.Dispose();

            return networkAdapterList;
        }

        /// <summary>
        /// After analysing the results of several tests on the network adapter query
        /// made using ManagementObjectSearcher, I came to the conclusion that IpAddress or IpSubnet
        /// array can have several values, among which are included both IPv6 and IPv4. The below function
        /// returns the first value that parses as an IPv4 address.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string GetIPv4AddressFromArray(string[] inputString)
        {
            string result = string.Empty; // If we do not find a match, we'll return blank
            try
            {
                foreach (string oneAddress in inputString)
                {
                    if (Regex.IsMatch(oneAddress,"\\d{1,3}.\\d{1,3}.\\d{1,3}.\\d{1,3}"))
                    {
                        // A candidate that passes the regex but fails to parse is skipped, and the
                        // loop moves on to the next entry.
                        try
                        {
                            IPAddress parsedAddress = IPAddress.Parse(oneAddress.Trim());
                            if (parsedAddress.AddressFamily == AddressFamily.InterNetwork)
                            {
                                result = parsedAddress.ToString();
                                break;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
