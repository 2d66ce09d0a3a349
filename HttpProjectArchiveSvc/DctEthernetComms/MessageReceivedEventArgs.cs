using System;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// A message from a drive: a text, and for UDP replies the drive's reply itself.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
        public IResponseMessage DeviceUdpReply { get; set; }
    }
}
