using System.Net;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// One IP-enabled network adapter of this computer, as NetworkAdapterInfo reads it.
    /// </summary>
    public class NetworkAdapter : INetworkAdapter
    {
        public IPAddress IpAddress { get; set; }
        public IPAddress Subnet { get; set; }
        public string MacId { get; set; }
        public string Name { get; set; }
    }
}
