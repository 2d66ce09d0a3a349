using System;
using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// The firmware files at hand and the upgraders for the drives of a browser.
    /// </summary>
    public interface IDriveFirmwareManager : IDisposable
    {
        /// <summary>
        /// The firmware files in the manager's folder; empty when the folder does not exist.
        /// </summary>
        List<IFirmwareFile1> FirmwareFiles { get; }

        /// <summary>
        /// An upgrader for the drive selected in the manager's browser, or null when none is.
        /// </summary>
        IFirmwareUpgrader CreateFirmwareUpgrader();
    }

    /// <summary>
    /// Upgrades one drive's firmware.
    /// </summary>
    public interface IFirmwareUpgrader
    {
        DriveState DriveState { get; }
        FwUpgraderState FwUpgraderState { get; }

        bool GotoBootMode(bool waitForBootMode);
        void SendFwStream(IFirmwareFile1 selectedFirmwareFile);
    }

    /// <summary>
    /// One firmware file: a header block followed by the program.
    /// </summary>
    public interface IFirmwareFile1
    {
        int FirmwareFileSize { get; }
        byte[] FirmwareHeaderBytes { get; }
        byte[] FirmwareProgramBytes { get; }
    }

    /// <summary>
    /// The state bytes a drive's boot loader sends during an upgrade.
    /// </summary>
    public enum DriveState : byte
    {
        IDLE,
        READY_FOR_COMMAND,
        FLASH_CONFIRMED,
        READY_FOR_FW,
        DONE
    }

    /// <summary>
    /// The upgrader's state; it holds every DriveState name, since a drive state is parsed into
    /// it.
    /// </summary>
    public enum FwUpgraderState
    {
        NOT_INITIALIZED,
        BootModeConfirmed,
        BootModeNotFound,
        BootReply,
        BootNoReply,
        IDLE,
        READY_FOR_COMMAND,
        FLASH_CONFIRMED,
        READY_FOR_FW,
        DONE
    }

    /// <summary>
    /// The drive type a drive reports.
    /// </summary>
    public enum InverterType : byte
    {
    }
}
