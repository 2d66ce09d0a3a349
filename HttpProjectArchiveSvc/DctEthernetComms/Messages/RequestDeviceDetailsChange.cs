using System;
using System.Net;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms.Messages
{
    /// <summary>
    /// Gives the drive with MacId new network settings (name, IP, subnet, gateway, flags), saved to
    /// flash when Save is set; with BootMode set it sends the drive to its boot loader instead.
    /// </summary>
    public class RequestDeviceDetailsChange : DeviceMessage
    {
        public const char Code = 'C';

        /// <summary>
        /// The subnet starts as the given mask; sentAsBroadcast sets SentAsBroadcast.
        /// </summary>
        public RequestDeviceDetailsChange(Version version, IPAddress subnetMask, bool sentAsBroadcast)
            : base(Code, version)
        {
            Subnet = subnetMask;
            SentAsBroadcast = sentAsBroadcast;
        }

        public RequestDeviceDetailsChange(byte[] bytes)
            : base(bytes)
        {
        }

        /// <summary>
        /// Takes the drive's identity and settings, as its reply gave them, from the drive info.
        /// </summary>
        public void InitializeDetailFromResponseByteArray(ISimpleDriveInfo3 driveInfo)
        {
            MacId = driveInfo.MacId;
            IpAddress = driveInfo.IpAddress;
            Subnet = driveInfo.Subnet;
            Gateway = driveInfo.Gateway;
            ShortName = driveInfo.DriveName;
            DhcpEnabledAutoFlag = driveInfo.DhcpEnabled;
            AutoIPEnabledAutoFlag = driveInfo.AutoIpEnabled;
            TamperProofSet = driveInfo.TamperProofSet;
        }
    }
}
