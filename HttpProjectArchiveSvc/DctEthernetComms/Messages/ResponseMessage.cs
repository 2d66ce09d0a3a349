using System;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms.Messages
{
    /// <summary>
    /// A drive's reply: its details, under the code 'R' from the running drive or 'S' from its boot
    /// loader.
    /// </summary>
    public class ResponseMessage : DeviceMessage, IResponseMessage
    {
        public const char DriveCode = 'R';
        public const char BootLoaderCode = 'S';

        public ResponseMessage(char msgCode, Version version)
            : base(msgCode, version)
        {
        }

        public ResponseMessage(byte[] bytes)
            : base(bytes)
        {
        }

        /// <summary>
        /// True when the packet carries one of the reply codes, not a request.
        /// </summary>
        public static bool IsReply(byte[] bytes)
        {
            return bytes.Length > 0 && (bytes[0] == DriveCode || bytes[0] == BootLoaderCode);
        }
    }
}
