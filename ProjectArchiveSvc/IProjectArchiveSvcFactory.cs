using System.Net;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Hands out the drive services.
    /// </summary>
    public interface IProjectArchiveSvcFactory
    {
        IDriveBrowser CreateDriveBrowser();
        IDriveParameterService CreateDriveParameterService();
        IMultiDriveScope CreateMultiDriveScope();
        IDriveChart CreateDriveChart();
    }

    public interface IProjectArchiveSvcFactory1 : IProjectArchiveSvcFactory
    {
        IDriveScope CreateDriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress);
        IScopeSamplingAndTriggerManager CreateScopeSamplingManager(IPAddress parentDriveIpAddress);
    }

    public interface IProjectArchiveSvcFactory2 : IProjectArchiveSvcFactory1
    {
        IDriveFirmwareManager CreateDriveFirmwareManager();
        IFileBrowser CreateFileBrowser();
        IFileTransfer CreateFileTransfer();
    }

    /// <summary>
    /// Releases the cached services, so the next Create builds them anew.
    /// </summary>
    public interface IProjectArchiveSvcFactory3 : IProjectArchiveSvcFactory2
    {
        void DestroyDriveBrowser();
        void DestroyDriveFirmwareManager();
        void DestroyFileBrowser();
        void DestroyFileTransfer();
    }

    /// <summary>
    /// Gives the view models the program's factory.
    /// </summary>
    public interface IProjectArchiveSvcFactoryProvider
    {
        IProjectArchiveSvcFactory ProjectArchiveSvcFactory { get; }
    }
}
