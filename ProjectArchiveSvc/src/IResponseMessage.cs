namespace ProjectArchiveSvc
{
    /// <summary>
    /// A drive's UDP reply to a scan or a request.
    /// </summary>
    public interface IResponseMessage
    {
        char MsgCode { get; }
        string MacIdString { get; }
        string FwVersion { get; }
    }
}
