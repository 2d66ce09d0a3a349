// Part of the stand-in for AC30 drives (see Program.cs): the boot loader, which takes a firmware
// upgrade over TCP port 1000 while the drive is in boot mode.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HttpProjectArchiveSvc.DctEthernetComms;
using ProjectArchiveSvc;

namespace DriveStandIn
{
    public partial class StandInDrive
    {
        private const int bootLoaderPort = 1000;
        /// <summary>
        /// The flash upgrade request: "Flash Upgrade" in the first 64 bytes, the program size as
        /// ASCII in the next 64.
        /// </summary>
        private const int flashRequestLength = 128;

        private readonly object bootLoaderLock = new object();
        private bool bootMode;
        private TcpListener bootLoaderListener;
        private TcpClient bootLoaderClient;

        /// <summary>
        /// Set by the UDP part on a boot mode request: while it is true the boot loader listens on
        /// TCP port 1000 at the drive's address. A finished upgrade clears it, as the drive then
        /// restarts with its new firmware. A drive that refuses boot mode keeps it false, and so
        /// answers the request as a running drive.
        /// </summary>
        public bool BootMode
        {
            get { return bootMode; }
            set
            {
                lock (bootLoaderLock)
                {
                    bootMode = value && !RefusesBootMode;
                }
                if (bootMode)
                    StartBootLoader();
                else
                    StopBootLoader();
            }
        }

        /// <summary>
        /// Makes the drive stay in its running firmware on a boot mode request.
        /// </summary>
        public bool RefusesBootMode { get; set; }

        /// <summary>
        /// The last flash upgrade request received.
        /// </summary>
        public byte[] FlashRequest { get; private set; }

        /// <summary>
        /// The header and program of the last upgrade that was done.
        /// </summary>
        public byte[] FirmwareHeader { get; private set; }
        public byte[] FirmwareProgram { get; private set; }

        /// <summary>
        /// Listens only in boot mode, so a drive started again (after a change of address) listens
        /// at its new address only if it was in boot mode.
        /// </summary>
        partial void StartBootLoader()
        {
            lock (bootLoaderLock)
            {
                if (!bootMode || bootLoaderListener != null)
                    return;

                bootLoaderListener = new TcpListener(IpAddress, bootLoaderPort);
                // The drive closes an upgrade's connection first, which leaves it in TIME_WAIT;
                // this lets the port be listened on again at once.
                bootLoaderListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                bootLoaderListener.Start();
                var thread = new Thread(RunBootLoader);
                thread.IsBackground = true;
                thread.Name = "Boot loader " + IpAddress;
                thread.Start(bootLoaderListener);
            }
        }

        /// <summary>
        /// Closes the listener, which frees the port and ends the boot loader's thread, and any
        /// connection open.
        /// </summary>
        partial void StopBootLoader()
        {
            lock (bootLoaderLock)
            {
                if (bootLoaderListener != null)
                {
                    bootLoaderListener.Stop();
                    bootLoaderListener = null;
                }
                if (bootLoaderClient != null)
                {
                    bootLoaderClient.Close();
                    bootLoaderClient = null;
                }
            }
        }

        /// <summary>
        /// Takes one connection at a time until an upgrade is done or the listener is stopped.
        /// </summary>
        private void RunBootLoader(object listener)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = ((TcpListener)listener).AcceptTcpClient())
                    {
                        lock (bootLoaderLock)
                        {
                            bootLoaderClient = client;
                        }
                        if (TakeUpgrade(client.GetStream()))
                        {
                            BootMode = false;
                            return;
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Sends one state byte at a time and waits for the packet that each one asks for:
        /// READY_FOR_COMMAND, the request; FLASH_CONFIRMED, the header; READY_FOR_FW, the program;
        /// then DONE.
        /// </summary>
        /// <returns>True when the whole upgrade was received; false when the connection closed or
        /// the request was not a flash upgrade.</returns>
        private bool TakeUpgrade(NetworkStream stream)
        {
            stream.WriteByte((byte)DriveState.READY_FOR_COMMAND);
            byte[] request = ReadBytes(stream, flashRequestLength);
            if (request == null || Encoding.ASCII.GetString(request, 0, 64).TrimEnd('\0') != "Flash Upgrade")
                return false;
            FlashRequest = request;
            int programSize = int.Parse(Encoding.ASCII.GetString(request, 64, 64).TrimEnd('\0'));

            stream.WriteByte((byte)DriveState.FLASH_CONFIRMED);
            byte[] header = ReadBytes(stream, FirmwareFile.HeaderLength);
            if (header == null)
                return false;

            stream.WriteByte((byte)DriveState.READY_FOR_FW);
            byte[] program = ReadBytes(stream, programSize);
            if (program == null)
                return false;

            FirmwareHeader = header;
            FirmwareProgram = program;
            stream.WriteByte((byte)DriveState.DONE);
            return true;
        }

        /// <returns>The next count bytes, or null when the connection closes first.</returns>
        private static byte[] ReadBytes(NetworkStream stream, int count)
        {
            var bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int readCount = stream.Read(bytes, read, count - read);
                if (readCount == 0)
                    return null;
                read += readCount;
            }
            return bytes;
        }
    }
}
