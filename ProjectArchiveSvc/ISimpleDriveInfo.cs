using System.Net;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// A drive found on the network.
    /// </summary>
    public interface ISimpleDriveInfo
    {
        byte[] MacId { get; }
        IPAddress IpAddress { get; set; }
    }

    public interface ISimpleDriveInfo1 : ISimpleDriveInfo
    {
        string DriveName { get; set; }
    }

    /// <summary>
    /// All the settings of a drive, with the local adapter that found it.
    /// </summary>
    public interface ISimpleDriveInfo3 : ISimpleDriveInfo1
    {
        string MacIdString { get; }
        IPAddress Subnet { get; set; }
        IPAddress Gateway { get; set; }
        bool DhcpEnabled { get; set; }
        bool AutoIpEnabled { get; set; }
        bool TamperProofSet { get; set; }
        string Firmware { get; }
        InverterType DriveType { get; }
        IPAddress LocalEthernetAdapter { get; }
        IPAddress LocalSubnet { get; }
    }
}
