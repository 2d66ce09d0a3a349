using System;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// Moves files to and from a drive. The factory builds, caches and releases it; it holds
    /// nothing of its own to release.
    /// </summary>
    public class HttpFileTransfer : IFileTransfer
    {
        public void Dispose()
        {
        }
    }
}
