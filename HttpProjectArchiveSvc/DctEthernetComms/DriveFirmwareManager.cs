using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc.DctEthernetComms
{
    /// <summary>
    /// Lists the firmware files of a folder and hands out upgraders for the drives of a browser;
    /// Dispose releases the upgraders it handed out.
    /// </summary>
    public class DriveFirmwareManager : IDriveFirmwareManager, IDisposable
    {
        private string firmwareFolder;
        private IDriveBrowser2 driveBrowser;
        private List<SeldelioFwUpgrader> firmwareUpgraders = new List<SeldelioFwUpgrader>();

        public DriveFirmwareManager(string firmwareFolder, IDriveBrowser2 driveBrowser)
        {
            this.firmwareFolder = firmwareFolder;
            this.driveBrowser = driveBrowser;
        }

        /// <summary>
        /// Read from the folder on every call, so files added since are listed; a folder that does
        /// not exist (the program not installed) gives an empty list.
        /// </summary>
        public List<IFirmwareFile1> FirmwareFiles
        {
            get
            {
                if (!Directory.Exists(firmwareFolder))
                    return new List<IFirmwareFile1>();

                return Directory.GetFiles(firmwareFolder).Select(f => (IFirmwareFile1)new FirmwareFile(f)).ToList();
            }
        }

        /// <summary>
        /// Creates an upgrader for the drive selected in the browser; the manager keeps it, to
        /// release it in Dispose.
        /// </summary>
        /// <returns>The upgrader, or null when no drive is selected.</returns>
        public IFirmwareUpgrader CreateFirmwareUpgrader()
        {
            var drive = driveBrowser.SelectedDrive as ISimpleDriveInfo3;
            if (drive == null)
                return null;

            var firmwareUpgrader = new SeldelioFwUpgrader(drive);
            firmwareUpgraders.Add(firmwareUpgrader);
            return firmwareUpgrader;
        }

        /// <summary>
        /// Disposes the upgraders handed out. The browser is the factory's and is left alone.
        /// </summary>
        public void Dispose()
        {
            foreach (SeldelioFwUpgrader firmwareUpgrader in firmwareUpgraders)
            {
                firmwareUpgrader.Dispose();
            }
            firmwareUpgraders.Clear();
        }
    }
}
