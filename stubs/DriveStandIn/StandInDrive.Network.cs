// Part of the stand-in for AC30 drives (see Program.cs): the drive's network settings and what it
// reports in its discovery replies; StandInNetwork.Udp.cs reads and changes them.
using System.Net;

namespace DriveStandIn
{
    public partial class StandInDrive
    {
        private IPAddress subnet = IPAddress.Parse("255.0.0.0");
        private IPAddress gateway = IPAddress.Any;
        private string firmwareVersion = "1.12.1";

        public IPAddress Subnet
        {
            get { return subnet; }
            set { subnet = value; }
        }

        public IPAddress Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        public bool DhcpEnabled { get; set; }
        public bool AutoIpEnabled { get; set; }
        public bool TamperProofSet { get; set; }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { firmwareVersion = value; }
        }

        /// <summary>
        /// The drive type byte it reports.
        /// </summary>
        public byte DriveType { get; set; }

        /// <summary>
        /// How long, in seconds, the last identify request asked the drive to wink; 0 when it never
        /// winked.
        /// </summary>
        public int WinkSeconds { get; set; }

        /// <summary>
        /// Whether the last settings change was saved to flash.
        /// </summary>
        public bool SettingsSaved { get; set; }

        /// <summary>
        /// How many scans were sent to the drive's own address rather than broadcast.
        /// </summary>
        public int DirectScans { get; set; }
    }
}
