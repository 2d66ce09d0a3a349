/*
 * Builds and parses the single fixed-size packet used by every discovery message. One constructor
 * fills defaults for a request about to be sent. The other reads a received packet into the
 * properties. ToByteArray writes those properties back at the same offsets, so a packet that is
 * parsed and then written keeps its fields. The private helpers do the byte slicing and the padded
 * ASCII text for both directions.
 */
using System;
using System.Net;
using System.Text;

namespace HttpProjectArchiveSvc.DctEthernetComms.Messages
{
    /// <summary>
    /// The byte layout shared by every discovery message, requests and drive replies alike: one
    /// fixed-size packet on UDP port 64195.
    /// <code>
    /// 0      message code (ASCII)        27..42 short name (ASCII, null-padded)
    /// 1..2   version bytes (major, minor) 43..58 firmware version (ASCII, null-padded)
    /// 3..8   MAC id                       59..63 unused
    /// 9..12  IP address
    /// 13..16 subnet mask
    /// 17..20 gateway
    /// 21     flags: 1 DHCP, 2 AutoIP, 4 tamper-proof, 8 boot mode, 16 save to flash
    /// 22..23 TCP port (big-endian)
    /// 24..25 identify time in seconds (big-endian)
    /// 26     drive type
    /// </code>
    /// </summary>
    public abstract class DeviceMessage
    {
        #region Layout

        /// <summary>
        /// Every packet is read and written at exactly this size, whatever length arrives.
        /// </summary>
        public const int MessageLength = 64;
        /// <summary>
        /// Width of both text fields: the short name runs 27 to 42 and the firmware version 43 to
        /// 58, which leaves 59 to 63 unused.
        /// </summary>
        private const int NameLength = 16;

        private const int CodeOffset = 0;
        private const int VersionOffset = 1;
        private const int MacIdOffset = 3;
        private const int IpAddressOffset = 9;
        private const int SubnetOffset = 13;
        private const int GatewayOffset = 17;
        private const int FlagsOffset = 21;
        private const int TcpPortOffset = 22;
        private const int TimeOffset = 24;
        private const int DriveTypeOffset = 26;
        private const int ShortNameOffset = 27;
        private const int FwVersionOffset = 43;

        private const byte DhcpFlag = 1;
        private const byte AutoIpFlag = 2;
        private const byte TamperProofFlag = 4;
        private const byte BootModeFlag = 8;
        private const byte SaveFlag = 16;

        #endregion

        protected DeviceMessage(char msgCode, Version version)
        {
            MsgCode = msgCode;
            // Only Major and Minor are kept, each cast to a byte, so version 2.0 gives {2, 0} and
            // a component above 255 keeps only its low byte.
            VersionBytes = new byte[] { (byte)version.Major, (byte)version.Minor };
            MacId = new byte[6];
            IpAddress = IPAddress.Any;
            Subnet = IPAddress.Any;
            Gateway = IPAddress.Any;
            ShortName = string.Empty;
            FwVersion = string.Empty;
        }

        /// <summary>
        /// Reads a message received as bytes; a short packet reads as zeros where it ends.
        /// </summary>
        protected DeviceMessage(byte[] bytes)
        {
            var packet = new byte[MessageLength];
            // Copying into a zeroed 64-byte buffer also drops anything past byte 63, so a longer
            // datagram parses from its first 64 bytes.
            Array.Copy(bytes, packet, Math.Min(bytes.Length, MessageLength));

            MsgCode = (char)packet[CodeOffset];
            VersionBytes = Slice(packet, VersionOffset, 2);
            MacId = Slice(packet, MacIdOffset, 6);
            // The four bytes are taken in packet order, so 192, 168, 1, 10 reads as 192.168.1.10.
            IpAddress = new IPAddress(Slice(packet, IpAddressOffset, 4));
            Subnet = new IPAddress(Slice(packet, SubnetOffset, 4));
            Gateway = new IPAddress(Slice(packet, GatewayOffset, 4));
            byte flags = packet[FlagsOffset];
            DhcpEnabledAutoFlag = (flags & DhcpFlag) != 0;
            AutoIPEnabledAutoFlag = (flags & AutoIpFlag) != 0;
            TamperProofSet = (flags & TamperProofFlag) != 0;
            BootMode = (flags & BootModeFlag) != 0;
            Save = (flags & SaveFlag) != 0;
            // High byte first: 0x01, 0xF6 gives 256 + 246 = 502. Time is read the same way.
            TcpPort = (packet[TcpPortOffset] << 8) | packet[TcpPortOffset + 1];
            Time = (packet[TimeOffset] << 8) | packet[TimeOffset + 1];
            DriveType = packet[DriveTypeOffset];
            ShortName = ReadText(packet, ShortNameOffset);
            FwVersion = ReadText(packet, FwVersionOffset);
        }

        #region Fields

        public char MsgCode { get; protected set; }
        public byte[] VersionBytes { get; set; }
        public byte[] MacId { get; set; }
        public IPAddress IpAddress { get; set; }
        public IPAddress Subnet { get; set; }
        public IPAddress Gateway { get; set; }
        public bool DhcpEnabledAutoFlag { get; set; }
        public bool AutoIPEnabledAutoFlag { get; set; }
        public bool TamperProofSet { get; set; }
        public bool BootMode { get; set; }
        public bool Save { get; set; }
        public int TcpPort { get; set; }
        public int Time { get; set; }
        public byte DriveType { get; set; }
        public string ShortName { get; set; }
        public string FwVersion { get; set; }

        /// <summary>
        /// Not sent: tells the client to broadcast the request rather than send it to IpAddress.
        /// </summary>
        public bool SentAsBroadcast { get; set; }

        public string MacIdString
        {
            // Hex pairs joined by hyphens, such as "00-1A-2B-3C-4D-5E"; SimpleDriveInfo compares
            // drives by this text.
            get { return BitConverter.ToString(MacId); }
        }

        #endregion

        /// <summary>
        /// The message as it goes on the wire.
        /// </summary>
        public byte[] ToByteArray()
        {
            var packet = new byte[MessageLength];
            packet[CodeOffset] = (byte)MsgCode;
            // At most 2 version bytes and 6 MAC bytes are copied, so a longer array is cut and a
            // shorter one leaves zeros behind it.
            Array.Copy(VersionBytes, 0, packet, VersionOffset, Math.Min(VersionBytes.Length, 2));
            Array.Copy(MacId, 0, packet, MacIdOffset, Math.Min(MacId.Length, 6));
            IpAddress.GetAddressBytes().CopyTo(packet, IpAddressOffset);
            Subnet.GetAddressBytes().CopyTo(packet, SubnetOffset);
            Gateway.GetAddressBytes().CopyTo(packet, GatewayOffset);
            // Each set flag adds its bit: DHCP and Save give 1 | 16 = 17, and reading 17 back sets
            // just those two flags.
            packet[FlagsOffset] = (byte)((DhcpEnabledAutoFlag ? DhcpFlag : 0) | (AutoIPEnabledAutoFlag ? AutoIpFlag : 0)
                | (TamperProofSet ? TamperProofFlag : 0) | (BootMode ? BootModeFlag : 0) | (Save ? SaveFlag : 0));
            // Only the low 16 bits go out: 502 is written as 0x01, 0xF6, and a value above 65535
            // loses its higher bits.
            packet[TcpPortOffset] = (byte)(TcpPort >> 8);
            packet[TcpPortOffset + 1] = (byte)TcpPort;
            packet[TimeOffset] = (byte)(Time >> 8);
            packet[TimeOffset + 1] = (byte)Time;
            packet[DriveTypeOffset] = DriveType;
            WriteText(packet, ShortNameOffset, ShortName);
            WriteText(packet, FwVersionOffset, FwVersion);
            return packet;
        }

        private static byte[] Slice(byte[] packet, int offset, int length)
        {
            var result = new byte[length];
            Array.Copy(packet, offset, result, 0, length);
            return result;
        }

        private static string ReadText(byte[] packet, int offset)
        {
            // All 16 bytes are decoded and only trailing nulls are trimmed, so a name that fills
            // the field needs no terminator. Bytes above 127 decode as '?'.
            return Encoding.ASCII.GetString(packet, offset, NameLength).TrimEnd('\0');
        }

        /// <summary>
        /// Writes at most NameLength characters; longer text is cut.
        /// </summary>
        private static void WriteText(byte[] packet, int offset, string text)
        {
            // Null is written as empty text. Characters outside ASCII are encoded as '?'. Bytes
            // after the text stay zero because the packet is newly allocated.
            byte[] textBytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Array.Copy(textBytes, 0, packet, offset, Math.Min(textBytes.Length, NameLength));
        }
    }
}
