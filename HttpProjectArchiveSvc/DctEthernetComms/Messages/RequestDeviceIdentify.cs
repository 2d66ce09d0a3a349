using System;

namespace HttpProjectArchiveSvc.DctEthernetComms.Messages
{
    /// <summary>
    /// Asks the drive with MacId to wink (identify itself) for Time seconds.
    /// </summary>
    public class RequestDeviceIdentify : DeviceMessage
    {
        public const char Code = 'I';

        public RequestDeviceIdentify(Version version)
            : base(Code, version)
        {
        }

        public RequestDeviceIdentify(byte[] bytes)
            : base(bytes)
        {
        }
    }
}
