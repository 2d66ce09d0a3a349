using System;

namespace HttpProjectArchiveSvc.DctEthernetComms.Messages
{
    /// <summary>
    /// A scan: every drive that gets it answers with its details. IpAddress holds the address the
    /// scan is sent to.
    /// </summary>
    public class RequestDeviceScan : DeviceMessage
    {
        public const char Code = 'D';

        public RequestDeviceScan(Version version)
            : base(Code, version)
        {
        }

        public RequestDeviceScan(byte[] bytes)
            : base(bytes)
        {
        }
    }
}
