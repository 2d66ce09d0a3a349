using System;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// Browses the files on a drive. The factory builds, caches and releases it; it holds nothing
    /// of its own to release.
    /// </summary>
    public class HttpFileBrowser : IFileBrowser
    {
        public void Dispose()
        {
        }
    }
}
