using System;
using System.Net;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// A drive found on the network, from its reply, with the local adapter that heard it. Its
    /// settings can be changed and handed to UpdateDriveSettings. Two are equal when their MACs
    /// are, so a drive that answers twice is listed once.
    /// </summary>
    public class SimpleDriveInfo : ISimpleDriveInfo3
    {
        public SimpleDriveInfo(IResponseMessage reply, IPAddress localIp, IPAddress localMask, bool fileBrowserSupported)
        {
            MacId = reply.MacId;
            MacIdString = reply.MacIdString;
            IpAddress = reply.IpAddress;
            Subnet = reply.Subnet;
            Gateway = reply.Gateway;
            DriveName = reply.ShortName;
            DhcpEnabled = reply.DhcpEnabledAutoFlag;
            AutoIpEnabled = reply.AutoIPEnabledAutoFlag;
            TamperProofSet = reply.TamperProofSet;
            Firmware = reply.FwVersion;
            DriveType = (InverterType)reply.DriveType;
            LocalEthernetAdapter = localIp;
            LocalSubnet = localMask;
            FileBrowserSupported = fileBrowserSupported;
        }

        public byte[] MacId { get; private set; }
        public string MacIdString { get; private set; }
        public IPAddress IpAddress { get; set; }
        public IPAddress Subnet { get; set; }
        public IPAddress Gateway { get; set; }
        public string DriveName { get; set; }
        public bool DhcpEnabled { get; set; }
        public bool AutoIpEnabled { get; set; }
        public bool TamperProofSet { get; set; }
        public string Firmware { get; private set; }
        public InverterType DriveType { get; private set; }
        public IPAddress LocalEthernetAdapter { get; private set; }
        public IPAddress LocalSubnet { get; private set; }

        /// <summary>
        /// Whether the drive's firmware serves the file browser (newer than 1.11).
        /// </summary>
        public bool FileBrowserSupported { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ISimpleDriveInfo3;
            return other != null && other.MacIdString == MacIdString;
        }

        public override int GetHashCode()
        {
            return MacIdString.GetHashCode();
        }
    }
}
