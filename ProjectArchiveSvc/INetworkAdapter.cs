using System.Net;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// One IP-enabled network adapter of this computer.
    /// </summary>
    public interface INetworkAdapter
    {
        IPAddress IpAddress { get; set; }
        IPAddress Subnet { get; set; }
        string MacId { get; set; }
        string Name { get; set; }
    }
}
