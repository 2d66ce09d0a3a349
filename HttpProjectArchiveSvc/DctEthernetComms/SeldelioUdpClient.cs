using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProjectArchiveSvc;
using HttpProjectArchiveSvc.DctEthernetComms.Messages;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// The discovery socket of one network adapter: bound to the adapter's address on the
    /// discovery port, it sends scans and requests to the drives and raises their replies, on its
    /// own receive thread.
    /// </summary>
    public class SeldelioUdpClient : IDisposable
    {
        private readonly Socket socket;
        private readonly int port;
        private readonly Thread receiveThread;
        private volatile bool disposed;

        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;

        public SeldelioUdpClient(IPAddress localIp, IPAddress localSubnetMask, int port)
        {
            LocalIpAddress = localIp;
            LocalSubnetMask = localSubnetMask;
            Version = new Version(2, 0);
            this.port = port;

            // Address reuse lets other clients on this computer, such as another adapter's, share
            // the discovery port.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = true;
            socket.Bind(new IPEndPoint(localIp, port));

            receiveThread = new Thread(ReceiveLoop);
            receiveThread.IsBackground = true;
            receiveThread.Name = "UDP Listening Thread " + localIp;
            receiveThread.Start();
        }

        public IPAddress LocalIpAddress { get; private set; }
        public IPAddress LocalSubnetMask { get; private set; }

        /// <summary>
        /// The protocol version this client speaks, sent in its requests' version bytes.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Sends a scan to one address: a drive's own, or the broadcast address for every drive.
        /// </summary>
        public void UdpDriveScan(IPAddress address)
        {
            var scan = new RequestDeviceScan(Version) { IpAddress = address };
            UdpRequest(scan, address);
        }

        /// <summary>
        /// Scans a subnet given as its address ("192.168.1.0" or "192.168.1"): a scan goes to each
        /// of its hosts 1 to 254, taken as a /24 subnet. Text that is no such address scans nothing.
        /// </summary>
        public void UdpDriveScan(string subnet)
        {
            string[] parts = (subnet ?? string.Empty).Trim().Split('.');
            IPAddress subnetAddress;
            if (parts.Length < 3 || !IPAddress.TryParse(string.Join(".", parts, 0, 3) + ".0", out subnetAddress))
            {
                return;
            }
            byte[] hostBytes = subnetAddress.GetAddressBytes();
            for (int host = 1; host < 255; host++)
            {
                hostBytes[3] = (byte)host;
                UdpDriveScan(new IPAddress(hostBytes));
            }
        }

        /// <summary>
        /// Sends a request to the broadcast address when SentAsBroadcast is set, else to the
        /// request's IpAddress.
        /// </summary>
        public void UdpRequest(DeviceMessage request)
        {
            UdpRequest(request, request.SentAsBroadcast ? IPAddress.Broadcast : request.IpAddress);
        }

        public void UdpRequest(DeviceMessage request, IPAddress remoteIpAddress)
        {
            byte[] bytes = request.ToByteArray();
            socket.SendTo(bytes, new IPEndPoint(remoteIpAddress, port));
        }

        /// <summary>
        /// Raises every packet received. Drive replies come with DeviceUdpReply set; anything else
        /// (another client's request on the shared port) comes with it null.
        /// </summary>
        private void ReceiveLoop()
        {
            var buffer = new byte[1024];
            while (!disposed)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = socket.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException) when (!disposed)
                {
                    // A port-unreachable answer to an earlier send ends up here on Windows.
                    continue;
                }
                catch (Exception)
                {
                    break;
                }

                var bytes = new byte[count];
                Array.Copy(buffer, bytes, count);
                var args = new MessageReceivedEventArgs();
                if (ResponseMessage.IsReply(bytes))
                {
                    var reply = new ResponseMessage(bytes);
                    args.DeviceUdpReply = reply;
                    args.Message = "Reply '" + reply.MsgCode + "' from " + reply.MacIdString + " at " + remote;
                }
                else
                {
                    args.Message = "Message of " + count + " bytes from " + remote;
                }
                if (UdpReceivedMessage != null)
                {
                    UdpReceivedMessage(this, args);
                }
            }
        }

        public void Dispose()
        {
            // Closing the socket ends the receive thread's wait.
            disposed = true;
            socket.Close();
        }
    }
}
