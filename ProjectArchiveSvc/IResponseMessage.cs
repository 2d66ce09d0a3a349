using System.Net;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// A drive's UDP reply to a scan or a request.
    /// </summary>
    public interface IResponseMessage
    {
        char MsgCode { get; }
        byte[] MacId { get; }
        string MacIdString { get; }
        IPAddress IpAddress { get; }
        IPAddress Subnet { get; }
        IPAddress Gateway { get; }
        string ShortName { get; }
        bool DhcpEnabledAutoFlag { get; }
        bool AutoIPEnabledAutoFlag { get; }
        bool TamperProofSet { get; }
        string FwVersion { get; }
        byte DriveType { get; }
    }
}
