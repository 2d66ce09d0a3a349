/*
 * Hands out the HTTP-based drive, file, scope and chart service objects behind the factory
 * interfaces. The file transfer, file browser, drive browser, firmware manager and drive chart are
 * created lazily, cached in fields and shared between callers until destroyed. Parameter services,
 * scopes, multi-drive scopes and sampling managers are built fresh on every call and are not
 * tracked. Dispose tears down each cached object, so the factory should live as long as the open
 * project.
 */
using System;
using System.Net;
using ProjectArchiveSvc;
using HttpProjectArchiveSvc.DctEthernetComms;
using HttpProjectArchiveSvc;

namespace FactoryClass
{
    public class ProjectArchiveSvcFactory : IProjectArchiveSvcFactory3, IProjectArchiveSvcFactory2, IProjectArchiveSvcFactory1, IProjectArchiveSvcFactory, IDisposable
    {
        /// <summary>
        /// Each cached service stays null until its Create method first runs, and goes back to null
        /// when its Destroy method or Dispose releases it.
        /// </summary>
        private IDriveBrowser driveBrowser = null;
        private IDriveFirmwareManager driveFirmwareManager = null;
        private IFileBrowser fileBrowser = null;
        private IFileTransfer fileTransfer = null;
        private IDriveChart driveChart = null;

        public IFileTransfer CreateFileTransfer()
        {
            // Repeated calls return the same instance until DestroyFileTransfer clears the field;
            // the next call then builds a new one.
            if (this.fileTransfer == null)
            {
                this.fileTransfer = new HttpProjectArchiveSvc.HttpFileTransfer();
            }

            return this.fileTransfer;
        }


        public IFileBrowser CreateFileBrowser()
        {

            if (this.fileBrowser == null)
            {
                this.fileBrowser = new HttpProjectArchiveSvc.HttpFileBrowser();
            }

            return this.fileBrowser;
        }


        public IDriveBrowser CreateDriveBrowser()
        {

            if (this.driveBrowser == null)
            {
                // The drive browser gets its own fresh parameter service, and the `as` cast passes
                // null if that object does not implement IDriveParameterService1.
                this.driveBrowser = new HttpProjectArchiveSvc.DriveBrowser(CreateDriveParameterService() as IDriveParameterService1);
            }

            return this.driveBrowser;
        }

        public IDriveFirmwareManager CreateDriveFirmwareManager()
        {
            if (this.driveFirmwareManager == null)
            {
                // Going through CreateDriveBrowser means the firmware manager shares the cached
                // drive browser, creating it first if none exists yet.
                this.driveFirmwareManager = new HttpProjectArchiveSvc.DctEthernetComms.DriveFirmwareManager(GetFirmwareFolder(),CreateDriveBrowser() as IDriveBrowser2);
            }

            return this.driveFirmwareManager;
        }

        /// <summary>
        /// Nothing is cached here, so every caller, including the other Create methods, gets a
        /// separate instance that this factory never disposes.
        /// </summary>
        public IDriveParameterService CreateDriveParameterService()
        {
            //Only create the drive parameter service.
            return new HttpProjectArchiveSvc.DriveParameterService();
        }


        /// <summary>
        ///     Create a new drive scope
        /// </summary>
        /// <param name="scopeId">Unique identifier of the drive scope (0 or 1)</param>
        /// <param name="parentDriveName">Name of the drive that this scope belongs to.  This is used when accessing parameters.</param>
        /// <param name="parentDriveIpAddress">IP address of the drive that this scope belongs to.</param>
        /// <returns>An interface to a drive scope</returns>
        public IDriveScope CreateDriveScope(System.UInt32 scopeId, string parentDriveName, IPAddress parentDriveIpAddress)
        {
            IDriveParameterService3 driveParameterService;
            IScopeSamplingAndTriggerManager scopeSamplingAndTriggerManager;
            IScopeChannelManager scopeChannelManager;

            // This parameter service is shared by the channel manager and the scope.
            // CreateScopeSamplingManager builds a second one of its own, so each scope uses two
            // separate instances.
            driveParameterService = CreateDriveParameterService() as IDriveParameterService3;
            scopeSamplingAndTriggerManager = CreateScopeSamplingManager(parentDriveIpAddress);
            scopeChannelManager = new ScopeChannelManager(driveParameterService, parentDriveIpAddress, parentDriveName);

            return new HttpProjectArchiveSvc.DriveScope(scopeId, parentDriveName, parentDriveIpAddress, driveParameterService, scopeSamplingAndTriggerManager, scopeChannelManager);
        }

        public IDriveScope CreateDriveScope()
        {
            // The parameterless overload exists only to satisfy an interface; scopes must be
            // created with an id, drive name and IP address.
            throw new NotSupportedException();
        }

        public IMultiDriveScope CreateMultiDriveScope()
        {
            // The multi-drive scope is given this factory itself and is not cached, so each call
            // yields an independent object.
            return new HttpProjectArchiveSvc.MultiDriveScope(this);
        }

        public IDriveChart CreateDriveChart()
        {
            if (this.driveChart == null)
            {
                // The chart is cached like the browsers, built with a fresh parameter service and
                // null as its second argument.
                this.driveChart = new HttpProjectArchiveSvc.DriveChart(CreateDriveParameterService(), null);
            }
            
            return this.driveChart;
        }

        public IScopeSamplingAndTriggerManager CreateScopeSamplingManager(IPAddress parentDriveIpAddress)
        {
            // A new sampling manager is built on every call, so scopes for the same drive address
            // do not share one.
            return new HttpProjectArchiveSvc.ScopeSamplingAndTriggerManager(parentDriveIpAddress, CreateDriveParameterService() as IDriveParameterService1);
        }

        public void DestroyDriveBrowser()
        {

            // Calling this when nothing has been created is a no-op. Clearing the field lets a
            // later CreateDriveBrowser build a fresh instance.
            if (this.driveBrowser != null)
            {
                this.driveBrowser.Dispose();
                this.driveBrowser = null;
            }
        }

        public void DestroyDriveFirmwareManager()
        {
            // Calling this when nothing has been created is a no-op, and clearing the field lets
            // the next create call rebuild.
            if (this.driveFirmwareManager != null)
            {
                this.driveFirmwareManager.Dispose();
                this.driveFirmwareManager = null;
            }
        }

        public void DestroyFileBrowser()
        {

            // Dispose comes before clearing the field, so the released instance is never handed
            // out again.
            if (this.fileBrowser != null)
            {
                this.fileBrowser.Dispose();
                this.fileBrowser = null;
            }
        }


        public void DestroyFileTransfer()
        {

            // Calling this when nothing has been created is a no-op, and clearing the field lets
            // the next create call rebuild.
            if (this.fileTransfer != null)
            {
                this.fileTransfer.Dispose();
                this.fileTransfer = null;
            }
        }

        /// <summary>
        /// Get the folder where the drive firmware is kept.
        /// </summary>
        /// <returns>Path of the drive firmware folder</returns>
        private string GetFirmwareFolder()
        {
            //Return the hard-coded folder.
            return "C:\\Program Files (x86)\\PriteNor Manufacturing Ltd\\PDQ\\3S CoDeSys\\QuickTool\\AC30Firmware";
        }

        /// <summary>
        ///     Call this when the project has been closed.
        /// </summary>
        public void Dispose()
        {
            //Ensure that all resources are released.

            //Drive Browser
            this.DestroyDriveBrowser();

            //Firmware Manager
            this.DestroyDriveFirmwareManager();

            //File Browser objects.
            this.DestroyFileBrowser();

            //File Transfer objects.
            this.DestroyFileTransfer();

            // The drive chart has no Destroy method of its own, so it is released inline here,
            // after the four cached services above.
            if (driveChart != null)
            {
                driveChart.Dispose();
                driveChart = null;
            }
        }

    }
}
