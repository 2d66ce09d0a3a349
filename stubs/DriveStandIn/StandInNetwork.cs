// Part of the stand-in for AC30 drives (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DriveStandIn
{
    /// <summary>
    /// The stand-in drives on this machine, and the parts they share (the UDP discovery port).
    /// Each part lives in a file of its own and is started and stopped from here.
    /// </summary>
    public partial class StandInNetwork : IDisposable
    {
        public StandInNetwork(IEnumerable<IPAddress> addresses)
        {
            int number = 1;
            Drives = addresses.Select(a => new StandInDrive(a, "Drive" + number++)).ToList();
        }

        public List<StandInDrive> Drives { get; private set; }

        public void Start()
        {
            foreach (StandInDrive drive in Drives)
                drive.Start();
            StartUdp();
        }

        public void Dispose()
        {
            StopUdp();
            foreach (StandInDrive drive in Drives)
                drive.Stop();
        }

        partial void StartUdp();
        partial void StopUdp();
    }

    /// <summary>
    /// One stand-in drive: its identity and network settings, and the servers that it runs at its
    /// address. Each server lives in a file of its own.
    /// </summary>
    public partial class StandInDrive
    {
        private static readonly DateTime startTime = DateTime.Now;

        public StandInDrive(IPAddress ipAddress, string name)
        {
            IpAddress = ipAddress;
            Name = name;
            // A locally administered MAC made from the drive's address, so every drive has its own.
            MacId = new byte[] { 0x02, 0xAC, 0x30 }.Concat(ipAddress.GetAddressBytes().Skip(1)).ToArray();
        }

        public IPAddress IpAddress { get; set; }
        public string Name { get; set; }
        public byte[] MacId { get; private set; }

        public string MacIdString
        {
            get { return BitConverter.ToString(MacId); }
        }

        /// <summary>
        /// The drive's clock: the time since the stand-in started.
        /// </summary>
        public TimeSpan Now
        {
            get { return DateTime.Now - startTime; }
        }

        public void Start()
        {
            StartWebServer();
            StartBootLoader();
        }

        public void Stop()
        {
            StopWebServer();
            StopBootLoader();
        }

        partial void StartWebServer();
        partial void StopWebServer();
        partial void StartBootLoader();
        partial void StopBootLoader();
    }
}
