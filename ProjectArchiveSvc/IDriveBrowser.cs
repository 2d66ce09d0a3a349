/*
 * Versioned drive-browser interfaces, each extending the one before. The base interface finds
 * drives into an observable list and keeps one selected. Later versions add an optional subnet
 * scan, and reading or changing the selected drive's network settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Finds the drives on the network and keeps the one selected.
    /// </summary>
    public interface IDriveBrowser : IDisposable
    {
        event EventHandler OnDriveSelected;

        ObservableCollection<ISimpleDriveInfo> DriveList { get; }
        ISimpleDriveInfo SelectedDrive { get; set; }

        void FindDrives();
        void WinkDrive(ISimpleDriveInfo drive);
    }

    public interface IDriveBrowser1 : IDriveBrowser
    {
        bool ScanSubNet { get; set; }
        string SubnetToScan { get; set; }
    }

    public interface IDriveBrowser2 : IDriveBrowser1
    {
    }

    public interface IDriveBrowser3 : IDriveBrowser2
    {
        List<KeyValuePair<string, string>> SelectedDriveAllSettingsKVP { get; }

        /// <summary>
        /// originalIpAddress is where the drive answers before the change. The tests then find the
        /// changed drive at its new address on a fresh scan.
        /// </summary>
        void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash);
    }
}
