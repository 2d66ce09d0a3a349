using System.IO;
using System.Linq;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// One firmware file: a header block of fixed length followed by the program. The upgrader
    /// sends the header and the program to the drive in two packets.
    /// </summary>
    public class FirmwareFile : IFirmwareFile1
    {
        /// <summary>
        /// The length of the header block at the start of every firmware file.
        /// </summary>
        public const int HeaderLength = 256;

        private byte[] firmwareHeaderBytes;
        private byte[] firmwareProgramBytes;

        /// <summary>
        /// Reads the whole file at once, so the bytes sent are those of the file when it was
        /// listed.
        /// </summary>
        /// <param name="filePath">Path of the firmware file.</param>
        public FirmwareFile(string filePath)
        {
            byte[] fileBytes = File.ReadAllBytes(filePath);
            firmwareHeaderBytes = fileBytes.Take(HeaderLength).ToArray();
            firmwareProgramBytes = fileBytes.Skip(HeaderLength).ToArray();
        }

        /// <summary>
        /// The size of the program, which the flash upgrade request tells the drive: the file's
        /// length less the header.
        /// </summary>
        public int FirmwareFileSize
        {
            get { return firmwareProgramBytes.Length; }
        }

        public byte[] FirmwareHeaderBytes
        {
            get { return firmwareHeaderBytes; }
        }

        public byte[] FirmwareProgramBytes
        {
            get { return firmwareProgramBytes; }
        }
    }
}
