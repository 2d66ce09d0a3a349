// Part of the stand-in for AC30 drives (see Program.cs): the drives' UDP side on the discovery port
// 64195. It answers scans with each drive's details, winks on identify, takes network settings
// changes and boot mode requests, reading and writing the messages with the AC30 Scope's own
// message classes.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HttpProjectArchiveSvc.DctEthernetComms.Messages;

namespace DriveStandIn
{
    public partial class StandInNetwork
    {
        private const int udpPort = 64195;
        private static readonly Version protocolVersion = new Version(2, 1);

        private Socket udpSocket;
        private Thread udpThread;

        /// <summary>
        /// One socket for all drives, bound to any address with address reuse, so that a client on
        /// this machine can bind the same port.
        /// </summary>
        partial void StartUdp()
        {
            udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpSocket.Bind(new IPEndPoint(IPAddress.Any, udpPort));
            udpThread = new Thread(UdpLoop) { IsBackground = true, Name = "Stand-in UDP" };
            udpThread.Start();
        }

        partial void StopUdp()
        {
            Socket socket = udpSocket;
            if (socket != null)
            {
                // Cleared first, so the loop knows that the socket's error means it was closed.
                udpSocket = null;
                socket.Close();
            }
        }

        private void UdpLoop()
        {
            Socket socket = udpSocket;
            var buffer = new byte[1024];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = socket.ReceiveFrom(buffer, ref sender);
                }
                catch (SocketException)
                {
                    if (socket != udpSocket)
                        break;
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                byte[] request = buffer.Take(count).ToArray();
                try
                {
                    Answer(socket, request, (IPEndPoint)sender);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Stand-in UDP: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Replies go back to the sender's address and port. Replies (this socket shares the port)
        /// and unknown codes are ignored.
        /// </summary>
        private void Answer(Socket socket, byte[] request, IPEndPoint sender)
        {
            if (request.Length == 0)
                return;

            switch ((char)request[0])
            {
                case RequestDeviceScan.Code:
                    // A drive answers a broadcast, or a scan sent to its own address (the scan carries
                    // the address it was sent to).
                    IPAddress destination = new RequestDeviceScan(request).IpAddress;
                    foreach (StandInDrive drive in Drives)
                    {
                        bool direct = drive.IpAddress.Equals(destination);
                        if (direct || destination.Equals(IPAddress.Broadcast))
                        {
                            if (direct)
                                drive.DirectScans++;
                            Reply(socket, drive, ResponseMessage.DriveCode, sender);
                        }
                    }
                    break;

                case RequestDeviceIdentify.Code:
                    var identify = new RequestDeviceIdentify(request);
                    StandInDrive winked = FindDrive(identify.MacIdString);
                    if (winked != null)
                        winked.WinkSeconds = identify.Time;
                    break;

                case RequestDeviceDetailsChange.Code:
                    var change = new RequestDeviceDetailsChange(request);
                    StandInDrive changed = FindDrive(change.MacIdString);
                    if (changed == null)
                        break;
                    if (change.BootMode)
                    {
                        // The drive restarts in its boot loader, which answers 'S'.
                        changed.BootMode = true;
                    }
                    else
                    {
                        ChangeSettings(changed, change);
                    }
                    Reply(socket, changed, changed.BootMode ? ResponseMessage.BootLoaderCode : ResponseMessage.DriveCode, sender);
                    break;
            }
        }

        private StandInDrive FindDrive(string macIdString)
        {
            return Drives.FirstOrDefault(d => d.MacIdString == macIdString);
        }

        /// <summary>
        /// Takes the new settings; a new address moves the drive's servers to it.
        /// </summary>
        private static void ChangeSettings(StandInDrive drive, RequestDeviceDetailsChange change)
        {
            drive.Name = change.ShortName;
            drive.Subnet = change.Subnet;
            drive.Gateway = change.Gateway;
            drive.DhcpEnabled = change.DhcpEnabledAutoFlag;
            drive.AutoIpEnabled = change.AutoIPEnabledAutoFlag;
            drive.TamperProofSet = change.TamperProofSet;
            drive.SettingsSaved = change.Save;
            if (!drive.IpAddress.Equals(change.IpAddress))
            {
                drive.Stop();
                drive.IpAddress = change.IpAddress;
                drive.Start();
            }
        }

        private static void Reply(Socket socket, StandInDrive drive, char code, IPEndPoint to)
        {
            var reply = new ResponseMessage(code, protocolVersion)
            {
                MacId = drive.MacId,
                IpAddress = drive.IpAddress,
                Subnet = drive.Subnet,
                Gateway = drive.Gateway,
                ShortName = drive.Name,
                DhcpEnabledAutoFlag = drive.DhcpEnabled,
                AutoIPEnabledAutoFlag = drive.AutoIpEnabled,
                TamperProofSet = drive.TamperProofSet,
                FwVersion = drive.FirmwareVersion,
                DriveType = drive.DriveType,
            };
            socket.SendTo(reply.ToByteArray(), to);
        }
    }
}
