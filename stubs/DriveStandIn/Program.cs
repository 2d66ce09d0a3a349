// Stand-in for AC30 drives, which are devices: not the drive's firmware, but a plain program that
// plays one or more drives on this machine, each on its own loopback address, so that the AC30
// Scope's services have something real to talk to.
using System;
using System.Linq;
using System.Net;

namespace DriveStandIn
{
    /// <summary>
    /// Usage: DriveStandIn [ip ...]; one drive per address (any 127.x.y.z), 127.0.0.2 when none is
    /// given. Runs until standard input ends or a line is entered.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var addresses = (args.Length > 0 ? args : new[] { "127.0.0.2" }).Select(IPAddress.Parse).ToArray();
            using (var network = new StandInNetwork(addresses))
            {
                network.Start();
                foreach (StandInDrive drive in network.Drives)
                {
                    Console.WriteLine("Drive " + drive.Name + " at " + drive.IpAddress + ", MAC " + drive.MacIdString);
                }
                Console.ReadLine();
            }
            return 0;
        }
    }
}
