using System;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Browses the files on a drive.
    /// </summary>
    public interface IFileBrowser : IDisposable
    {
    }

    /// <summary>
    /// Moves files to and from a drive.
    /// </summary>
    public interface IFileTransfer : IDisposable
    {
    }
}
