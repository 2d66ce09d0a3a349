using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ProjectArchiveSvc;
using System.Timers;


namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// Runs one drive's upgrade: a UDP boot-mode command, a ping check, a TCP connect, then one
    /// packet for each state byte the drive sends back.
    /// </summary>
    public class SeldelioFwUpgrader : IFirmwareUpgrader, IDisposable
    {
        public event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;
        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;

        public string CurrentFirmwareVersion
        {
            get { return simpleDriveInfo.Firmware; }
        }

        public string DriveName
        {
            get { return simpleDriveInfo.DriveName; }
        }

        public DriveState DriveState
        {
            set { driveState = value; }
            get { return driveState; }
        }

        public InverterType DriveType
        {
            get { return simpleDriveInfo.DriveType; }
        }

        public string FirmwareVersion
        {
            set { firmwareVersion = value; }
            get { return firmwareVersion; }
        }

        public bool IsBootLoaderOnly { get; set; }

        public string MacIdString
        {
            get { return simpleDriveInfo.MacIdString; }
        }

        public uint ProgramLength { get; set; }

        public IPAddress RemoteGateway
        {
            get { return simpleDriveInfo.Gateway; }
        }

        public IPAddress RemoteIpAddress
        {
            get { return simpleDriveInfo.IpAddress; }
        }

        public FwUpgraderState FwUpgraderState
        {
            get { return state; }
            set { state = value; }
        }

        public IPAddress RemoteSubnetMask
        {
            get { return simpleDriveInfo.LocalSubnet; }
        }

        public bool ValidFirmware { get; set; }

        /// <summary>
        /// Also sets the length of the flash upgrade request packet: two 64-byte fields.
        /// </summary>
        private const int receiveBufferSize = 128;
        private int tcpPort = 1000;
        private Thread tcpListenThread;
        private SeldelioUdpClientManager seldelioUdpClientManager;
        private TcpClient tcpClient;
        private Stream tcpStream;
        private IAsyncResult asyncResult;
        private FwUpgraderState state;
        private DriveState driveState;
        private byte[] receiveBuffer = new byte[receiveBufferSize];
        private byte[] flashUpgradeRequestHeaderBytes;
        private byte[] firmwareHeaderBytes;
        private byte[] firmwareProgramBytes;
        private string bootModeMacId;
        private ISimpleDriveInfo3 simpleDriveInfo;
        private Ping ping;
        private string firmwareVersion;
        private System.Timers.Timer bootModeKeepAwake;
        private IPAddress localSubnetMask;
        private IPAddress localGateway;
        private IPAddress localIpAddress;

        public SeldelioFwUpgrader(ISimpleDriveInfo3 simpleDriveInfo)
        {
            this.simpleDriveInfo = simpleDriveInfo;
            localIpAddress = simpleDriveInfo.LocalEthernetAdapter;
            localSubnetMask = simpleDriveInfo.LocalSubnet;
            localGateway = simpleDriveInfo.Gateway;
            bootModeMacId = simpleDriveInfo.MacIdString;
            tcpClient = new TcpClient();
            FwUpgraderState = FwUpgraderState.NOT_INITIALIZED;

            NewUdpClient();
            ping = new Ping();
            ping.PingCompleted += ping_PingCompleted;
            
            bootModeKeepAwake = new System.Timers.Timer();
            bootModeKeepAwake.Elapsed += bootModeKeepAwake_Elapsed;
            // Every 30 s while running, boot mode is requested again if the drive reports IDLE,
            // and the drive is pinged.
            bootModeKeepAwake.Interval = 30000;
        }

        private void bootModeKeepAwake_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DriveState == DriveState.IDLE)
                GotoBootMode(false);

            TestDriveConnection(false);
        }

        void ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            // A confirmed boot mode is kept, as GotoBootMode reports it; the ping changes nothing
            // then.
            if (FwUpgraderState == FwUpgraderState.BootModeConfirmed)
                return;

            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
                FwUpgraderState = FwUpgraderState.BootReply;
            else
                FwUpgraderState = FwUpgraderState.BootNoReply;

            // The ping result goes out through the UDP event as the state name, BootReply or
            // BootNoReply.
            RaiseUdpMessage(FwUpgraderState.ToString());
        }

        private void TestDriveConnection(bool sendOnePingToAllowFirmwareToDo_ARP_Request)
        {
            try
            {
                // The blocking ping lets the PC finish its ARP request, so the asynchronous ping
                // that follows can get an answer.
                if (sendOnePingToAllowFirmwareToDo_ARP_Request) //some times the first ping go unheard as the PC makes an ARP request.
                    ping.Send(RemoteIpAddress);

                // Ping errors are swallowed, and the state is then left as it was.
                ping.SendAsync(RemoteIpAddress, new object());
            }
            catch { }
        }
        
        private void NewUdpClient()
        {
            seldelioUdpClientManager = SeldelioUdpClientManager.Instance;
            seldelioUdpClientManager.UdpMessageReceived += SeldelioUdpClientManager_UdpMessageReceived;
        }

        void SeldelioUdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            IResponseMessage responseMessage = args.DeviceUdpReply;
            // The UDP manager is a shared instance, so replies are filtered by this drive's MAC id
            // and other drives' replies are ignored.
            if (responseMessage != null && responseMessage.MacIdString == bootModeMacId)
            {
                if (responseMessage.MsgCode == 'S') /// The boot loader responds to the broadcast command with an "S"
                    FwUpgraderState = FwUpgraderState.BootModeConfirmed;
                else
                    FwUpgraderState = FwUpgraderState.BootModeNotFound;  

                RaiseUdpMessage(args);
            }
        }

        private void RaiseUdpMessage(string message)
        {
            if (UdpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                UdpReceivedMessage(this, args);
            }
        }

        private void RaiseUdpMessage(MessageReceivedEventArgs args)
        {
            if (UdpReceivedMessage != null)
                UdpReceivedMessage(this, args);
        }

        /// <summary>
        /// Connect TCP client to server using TCP Port and the remote IP address of the drive.
        /// </summary>
        public void Connect()
        {
            try
            {
                if (!tcpClient.Client.Connected)
                {
                    // The stored result lets the callback react only to this connect attempt; the
                    // callback waits on the lock until it is stored.
                    lock (tcpClient)
                        asyncResult = tcpClient.Client.BeginConnect(RemoteIpAddress.ToString(), tcpPort, TcpClientConnected, null);
                }
            }
            catch (Exception e) { RaiseTcpMessage(e.Message); }
        }

        private void TcpClientConnected(IAsyncResult result)
        {
            try
            {
                tcpClient.EndConnect(result);
                // The listener is started and the first packet sent only for the latest
                // BeginConnect and an open connection. Taking the lock waits until Connect has
                // stored that BeginConnect's result.
                lock (tcpClient) { }
                if (result == asyncResult && tcpClient.Connected)
                {
                    tcpStream = tcpClient.GetStream();
                    // The packet for the state so far goes before the listener starts, so a state
                    // byte that arrives at once does not get its packet sent twice.
                    SendNextDriveMessage();
                    StartListeningThread();
                }
            }
            catch (Exception e) { RaiseTcpMessage(e.Message); }
        }

        //state byte received back from the TCP client
        private void RaiseTcpMessage(byte message)
        {
            driveState = (DriveState)message;
            // Every DriveState name must also exist in FwUpgraderState, or Enum.Parse throws; on
            // the listener thread that exception ends listening silently.
            FwUpgraderState = (FwUpgraderState)Enum.Parse(typeof(FwUpgraderState), driveState.ToString());
           
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = FwUpgraderState.ToString();
                TcpReceivedMessage(this, args);
            }

            // Each state byte triggers the next packet: READY_FOR_COMMAND sends the request,
            // FLASH_CONFIRMED the header, READY_FOR_FW the program, and DONE sends nothing.
            SendNextDriveMessage();
        }

        //string message received back from the TCP client
        private void RaiseTcpMessage(string message)
        {
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                TcpReceivedMessage(this, args);
            }

            // driveState is not changed by a text message, so the packet for the last state
            // received is sent again, while the connection is open.
            SendNextDriveMessage();
        }

        private void SendNextDriveMessage()
        {
            if (tcpStream != null)
            {
                if (tcpStream.CanWrite)
                {
                    switch (driveState)
                    {
                        case DriveState.READY_FOR_COMMAND:
                            SendMessage(flashUpgradeRequestHeaderBytes);
                            break;
                        case DriveState.FLASH_CONFIRMED:
                            SendMessage(firmwareHeaderBytes);
                            break;
                        case DriveState.READY_FOR_FW:
                            SendMessage(firmwareProgramBytes);
                            break;
                        case DriveState.DONE:
                            break; //don't sent anything more
                    }
                }
            }
        }

        /// <summary>
        /// Sends a byte array over TCP client
        /// </summary>
        /// <param name="byteArray">Array of bytes to send over TCP client</param>
        public void SendMessage(byte[] byteArray)
        {
            if (tcpStream != null)
            {
                try
                {
                    // The write does not block; EndWrite runs in WriteCompleted.
                    tcpStream.BeginWrite(byteArray, 0, byteArray.Length, WriteCompleted, null);
                }
                // A stream that cannot be written to is dropped, so the message raised sends
                // nothing again.
                catch (Exception e) { tcpStream = null; RaiseTcpMessage(e.Message); }
            }
            else
            {
                RaiseTcpMessage("TcpStream is Null");
            }
        }

        private void StartListeningThread()
        {
            if (tcpListenThread == null)
            {
                tcpListenThread = new Thread(ListenThread);
                // A background thread does not keep the process alive on exit.
                tcpListenThread.IsBackground = true;
                tcpListenThread.Name = "TCP Listening Thread";
                tcpListenThread.Start();
            }
        }

        private void ListenThread()
        {
            try
            {
                while (true)
                {
                    // Read blocks until data arrives; a count of 0 means the drive closed the
                    // connection.
                    int readCount = tcpStream.Read(receiveBuffer, 0, receiveBuffer.Length);
                    if (readCount == 0) //the remote end closed the connection
                    {
                        tcpStream = null;
                        RaiseTcpMessage("TcpConnectionClosed");
                        break;
                    }
                    List<byte> readBuffer = receiveBuffer.ToList().Take(readCount).ToList(); //Get all received bytes...
                    
                    // A read of exactly one byte is taken as a state code, and anything longer as
                    // ASCII text; a state byte that arrives together with other bytes is read as
                    // text.
                    if (readBuffer.Count == 1) //only one byte at a time is a state change
                        RaiseTcpMessage(readBuffer[0]);
                    else
                        RaiseTcpMessage(Encoding.ASCII.GetString(readBuffer.ToArray()));
                }
            }
            catch (ThreadAbortException) { }
            catch (ThreadInterruptedException) { }
            catch (IOException) { tcpStream = null; RaiseTcpMessage("TcpConnectionClosed"); }
            catch (Exception) { }
        }

        private void WriteCompleted(IAsyncResult result)
        {
            // A failed write ends the connection as a failed BeginWrite does; on this pool thread
            // an exception would end the process.
            try { tcpStream.EndWrite(result); }
            catch (Exception e) { tcpStream = null; RaiseTcpMessage(e.Message); }
        }

        public void Dispose()
        {
            if (bootModeKeepAwake != null)
            {
                bootModeKeepAwake.Stop();
                bootModeKeepAwake.Elapsed -= bootModeKeepAwake_Elapsed;
                bootModeKeepAwake.Dispose();
            }
            ping.Dispose();
            if (tcpListenThread != null)
            {
                // Aborting raises ThreadAbortException in ListenThread, which catches it without
                // reporting.
                tcpListenThread.Abort();
                tcpListenThread = null;
            }
            if (tcpClient != null)
            {
                if (tcpClient.Connected)
                    tcpClient.GetStream().Close();
                tcpClient.Close();
                tcpClient = null;
                Thread.Sleep(500); //give some time for the TCP client to clean itself up (there's no actual evidence I know of to suggest this is required, but anecdotally it has seemed to help)
            }
            // The manager is shared, so this handler must be removed or it keeps receiving after
            // Dispose.
            seldelioUdpClientManager.UdpMessageReceived -= SeldelioUdpClientManager_UdpMessageReceived;
        }

        public bool IsConnected
        {
            get
            {
                return tcpClient == null ? false : tcpClient.Connected;
            }
        }

        #region Firmware Upgrade Code

        public void GetFwBytes(Stream myStream)
        {
        }

        /// <summary>
        /// Sends a firmware file to a remote device.
        /// </summary>
        /// <param name="selectedFirmwareFile">The firmware file to send.</param>
        public void SendFwStream(IFirmwareFile1 selectedFirmwareFile)
        {
            #region Flash Message Packet 

            // The 128-byte request holds "Flash Upgrade" null-padded in bytes 0-63 and the program
            // size as decimal ASCII in bytes 64-127; for a size of 245760 that is "245760" at
            // offset 64 followed by 58 nulls.
            flashUpgradeRequestHeaderBytes = new Byte[receiveBufferSize];
            Encoding.ASCII.GetBytes("Flash Upgrade").CopyTo(flashUpgradeRequestHeaderBytes, 0); //"Flash Upgrade" padded with nulls to 64 bytes + (firmware program size in ASCII) padded with nulls to 64 bytes
            int programSize = selectedFirmwareFile.FirmwareFileSize;

            Byte[] byteArray = new Byte[64];
            Encoding.ASCII.GetBytes(programSize.ToString()).CopyTo(byteArray, 0);
            byteArray.CopyTo(flashUpgradeRequestHeaderBytes, 64);

            #endregion
            
            firmwareHeaderBytes = selectedFirmwareFile.FirmwareHeaderBytes;
            firmwareProgramBytes = selectedFirmwareFile.FirmwareProgramBytes;
            
            // All three packets must be built before this, because the connect callback may send
            // one at once.
            Connect();
        }

        public bool GotoBootMode(bool waitForBootMode)
        {
            if (!bootModeKeepAwake.Enabled)
            {
                // Started on the first call and stopped only in Dispose.
                bootModeKeepAwake.Start();
            }
            
            // An earlier reply does not answer this request.
            FwUpgraderState = FwUpgraderState.NOT_INITIALIZED;
            seldelioUdpClientManager.GotoBootMode(simpleDriveInfo);

            if (waitForBootMode)
            {
                // Allows a single 500 ms wait if the "S" reply has not arrived yet.
                if (FwUpgraderState != FwUpgraderState.BootModeConfirmed)
                    Thread.Sleep(500);
            }

            TestDriveConnection(true);

            // Polls up to 20 × 100 ms = 2 s; the result is false on timeout or on any reply other
            // than "S".
            for (int i = 20; i > 0; i--)
            {
                if (FwUpgraderState == FwUpgraderState.BootModeConfirmed)
                    break;
                if (FwUpgraderState == FwUpgraderState.BootModeNotFound)
                    break;

                Thread.Sleep(100);
            }

            return FwUpgraderState == FwUpgraderState.BootModeConfirmed;
        }

        public void UpdateTcpEthernetPortSettings()
        {
            seldelioUdpClientManager.UpdateTcpEthernetPortSettings(simpleDriveInfo, RemoteIpAddress, RemoteSubnetMask, RemoteGateway);
            // The ping checks that the drive answers at its address after the change; the result
            // arrives through UdpReceivedMessage.
            TestDriveConnection(false); 
        }
        #endregion
        public delegate void RaiseMessageDelegate(string text);
    }
}
