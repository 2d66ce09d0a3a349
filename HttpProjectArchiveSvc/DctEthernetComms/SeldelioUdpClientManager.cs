/*
 * Keeps one shared manager that owns a UDP client per local network adapter, all on one fixed
 * port, and uses them to discover drives and to send settings-change, boot-mode and identify
 * requests. RefreshNetworkAdapters rebuilds the client list and subscribes to each client's
 * received-message event, and replies that carry a device reply are passed on through
 * UdpMessageReceived. FindDrives builds the list on first use when no adapters are known. Methods
 * aimed at one drive pick the client whose local address matches the drive's recorded local
 * adapter, and send nothing if no client matches. Dispose unsubscribes and disposes the clients
 * and clears the shared instance, so the next Instance access creates a fresh manager.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ProjectArchiveSvc;
using HttpProjectArchiveSvc.DctEthernetComms.Messages;
namespace HttpProjectArchiveSvc.DctEthernetComms
{
    internal class SeldelioUdpClientManager : IDisposable
    {
        /// <summary>
        /// UDP port given to every client created in RefreshNetworkAdapters.
        /// </summary>
        const int port = 64195;
        /// <summary>
        /// Written into the request by UpdateTcpEthernetPortSettings, whereas GotoBootMode sets the
        /// TCP port to 0.
        /// </summary>
        const int tcpPort = 1000;

        /// <summary>
        /// Read by FindDrives only when scanSubNet is true, and passed to the scan as a string
        /// rather than an IPAddress.
        /// </summary>
        public string SubnetToScan
        {
            get;
            set;
        }

        /// <summary>
        /// Empty until RefreshNetworkAdapters runs, and FindDrives treats an empty list as the
        /// signal to enumerate adapters.
        /// </summary>
        private List<INetworkAdapter> networkAdapters = new List<INetworkAdapter>();
        private List<SeldelioUdpClient> udpClients = new List<SeldelioUdpClient>();

        public event EventHandler<MessageReceivedEventArgs> UdpMessageReceived;

        private static SeldelioUdpClientManager instance;
        private SeldelioUdpClientManager()
        {

        }

        /// <summary>
        /// Creates the manager on first access, and again after Dispose has set the field back to
        /// null.
        /// </summary>
        public static SeldelioUdpClientManager Instance
        {
            get { 
                if (instance == null)
                {
                    instance = new SeldelioUdpClientManager();
                }
                return instance;
            }
        }

        public void RefreshNetworkAdapters()
        {
            networkAdapters = NetworkAdapterInfo.EnumerateAllNetworkAdaptersAsList();
            
            // Each old client is unsubscribed before disposal so it cannot raise events into the
            // manager, then the list is emptied so no disposed client is reused.
            foreach (SeldelioUdpClient pUdpClient in udpClients)
            {
                pUdpClient.UdpReceivedMessage -= new EventHandler<MessageReceivedEventArgs>(UdpClient_UdpReceivedMessage);
                pUdpClient.Dispose();
            }
            udpClients.Clear();

            foreach (INetworkAdapter adapter in networkAdapters)
            {
                // One client per adapter, bound to that adapter's address and subnet; if no
                // adapters are found the list stays empty and later sends do nothing.
                var pUdpClient = new SeldelioUdpClient(adapter.IpAddress, adapter.Subnet, port);
                udpClients.Add(pUdpClient);
                pUdpClient.UdpReceivedMessage += new EventHandler<MessageReceivedEventArgs>(UdpClient_UdpReceivedMessage);
            }
        }

        private void UdpClient_UdpReceivedMessage(object sender, MessageReceivedEventArgs args)
        {
            // Messages without a device reply are dropped here, and the per-adapter client that
            // raised the event is passed on as the sender.
            if (args.DeviceUdpReply != null)
            {
                if (UdpMessageReceived != null)
                {
                    UdpMessageReceived(sender, args);
                }
            }
        }

        public void Dispose()
        {

            foreach (SeldelioUdpClient pUdpClient in udpClients)
            {
                pUdpClient.UdpReceivedMessage -= new EventHandler<MessageReceivedEventArgs>(UdpClient_UdpReceivedMessage);
                pUdpClient.Dispose();
            }

            // With the field cleared, the next Instance call builds a new manager with empty
            // lists.
            instance = null;
        }

        public void FindDrives(bool scanSubNet)
        {
            // Only an empty adapter list triggers a refresh, so if enumeration finds none, every
            // call enumerates again.
            if (networkAdapters.Count == 0)
            {
                RefreshNetworkAdapters();
            }

            foreach (SeldelioUdpClient pUdpClient in udpClients)
            {
                // Each client sends a broadcast scan, plus a scan of SubnetToScan when requested,
                // so one call sends up to two scans per adapter.
                pUdpClient.UdpDriveScan(IPAddress.Broadcast);

                if (scanSubNet)
                {
                    pUdpClient.UdpDriveScan(SubnetToScan);
                }
            }
        }

        public void GotoBootMode(ISimpleDriveInfo3 drive)
        {
            SeldelioUdpClient pUdpClient = null;
            foreach (SeldelioUdpClient client in udpClients)
            {
                // Matches by comparing address strings, while the update methods use Equals; in
                // both cases the first matching client wins.
                if (client.LocalIpAddress.ToString() == drive.LocalEthernetAdapter.ToString())
                {
                    pUdpClient = client;
                    break;
                }
            }
            if (pUdpClient != null)
            {
                RequestDeviceDetailsChange getIpInfoReq = GetRequestDeviceDetailsChange(pUdpClient, drive);
                // Boot mode uses port 0 and the boot flag, and the request goes to the drive
                // directly rather than as a broadcast.
                getIpInfoReq.TcpPort = 0;
                getIpInfoReq.BootMode = true;
                getIpInfoReq.SentAsBroadcast = false;
                
                pUdpClient.UdpRequest(getIpInfoReq);
            }
        }

        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
            SeldelioUdpClient pUdpClient = null;
            foreach (SeldelioUdpClient client in udpClients)
            {
                if (client.LocalIpAddress.Equals(updatedSimpleDriveInfo.LocalEthernetAdapter))
                {
                    pUdpClient = client;
                    break;
                }
            }
            if (pUdpClient != null)
            {
                RequestDeviceDetailsChange getIpInfoReq = GetRequestDeviceDetailsChange(pUdpClient, updatedSimpleDriveInfo);
                getIpInfoReq.Save = saveToFlash;
                getIpInfoReq.SentAsBroadcast = false;

                // The request itself carries the updated address, and originalIpAddress is passed
                // alongside it.
                pUdpClient.UdpRequest(getIpInfoReq, originalIpAddress);
            }
        }

        public void UpdateTcpEthernetPortSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress remoteIpAddress, IPAddress remoteSubnetMask, IPAddress remoteGateway)
        {
            SeldelioUdpClient pUdpClient = null;
            foreach (SeldelioUdpClient client in udpClients)
            {
                if (client.LocalIpAddress.Equals(updatedSimpleDriveInfo.LocalEthernetAdapter))
                {
                    pUdpClient = client;
                    break;
                }
            }
            if (pUdpClient != null)
            {
                // Unlike GetRequestDeviceDetailsChange, this uses the remote subnet mask and false
                // as constructor arguments, fills the details from the drive info, then overwrites
                // address, subnet and gateway with the remote values.
                RequestDeviceDetailsChange requestDeviceDetails = new RequestDeviceDetailsChange(pUdpClient.Version, remoteSubnetMask, false);

                //Never change the device's MAC Id
                requestDeviceDetails.InitializeDetailFromResponseByteArray(updatedSimpleDriveInfo);

                requestDeviceDetails.IpAddress = remoteIpAddress;
                requestDeviceDetails.Subnet = remoteSubnetMask;
                requestDeviceDetails.Gateway = remoteGateway;

                requestDeviceDetails.TcpPort = tcpPort;
                requestDeviceDetails.BootMode = false;

                //For this specific purpose we want to let the drive know that this is the V2.1 protocol
                requestDeviceDetails.VersionBytes = new byte[] { 2, 1 };

                pUdpClient.UdpRequest(requestDeviceDetails);
            }
        }

        public void WinkDrive(ISimpleDriveInfo drive)
        {
            RequestDeviceIdentify requestIdentify = new RequestDeviceIdentify(new Version(2, 1));

            requestIdentify.MacId = drive.MacId;
            // The drive's adapter is not looked up here, so the identify request, addressed by MAC
            // and IP with a time of 10, is sent through every client.
            requestIdentify.Time = 10;
            requestIdentify.IpAddress = drive.IpAddress;
            requestIdentify.SentAsBroadcast = false;

            foreach (SeldelioUdpClient pUdpClient in udpClients)
            {
                pUdpClient.UdpRequest(requestIdentify);
            }
        }

        private RequestDeviceDetailsChange GetRequestDeviceDetailsChange(SeldelioUdpClient udpClient, ISimpleDriveInfo3 updatedSimpleDriveInfo)
        {

            // Builds the base change request from the client's version and local subnet mask,
            // copying the drive's current settings; callers then adjust the port, boot, save and
            // broadcast flags.
            return new RequestDeviceDetailsChange(udpClient.Version, udpClient.LocalSubnetMask, true)
            {
                MacId = updatedSimpleDriveInfo.MacId, //Never change MAC Id
                AutoIPEnabledAutoFlag = updatedSimpleDriveInfo.AutoIpEnabled,
                DhcpEnabledAutoFlag = updatedSimpleDriveInfo.DhcpEnabled,
                Gateway = updatedSimpleDriveInfo.Gateway,
                IpAddress = updatedSimpleDriveInfo.IpAddress,
                Subnet = updatedSimpleDriveInfo.Subnet,
                ShortName = updatedSimpleDriveInfo.DriveName,
                TamperProofSet = updatedSimpleDriveInfo.TamperProofSet,
            };
        }
    }
}
