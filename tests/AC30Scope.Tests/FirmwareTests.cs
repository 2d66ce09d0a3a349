using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DriveStandIn;
using HttpProjectArchiveSvc.DctEthernetComms;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// Firmware upgrade of a drive: boot mode over UDP, a ping, then the TCP flash
    /// sequence with the drive stand-in's boot loader.
    /// </summary>
    [Collection("Drives")]
    public class FirmwareTests : IDisposable
    {
        private readonly DrivesFixture fixture;
        private readonly IDriveBrowser2 browser;
        /// <summary>
        /// A random name under the temp path, so each test instance gets its own folder.
        /// </summary>
        private readonly string firmwareFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FirmwareTests(DrivesFixture fixture)
        {
            this.fixture = fixture;
            browser = (IDriveBrowser2)fixture.Factory.CreateDriveBrowser();
            browser.FindDrives();
            // Polls until Drive1 has answered; ToList snapshots the list while replies arrive.
            browser.SelectedDrive = WaitFor(() => browser.DriveList.ToList().FirstOrDefault(d => d.IpAddress.Equals(DrivesFixture.Drive1Address)));
            Directory.CreateDirectory(firmwareFolder);
        }

        public void Dispose()
        {
            fixture.Factory.DestroyDriveFirmwareManager();
            fixture.Drive1.RefusesBootMode = false;
            fixture.Drive1.BootMode = false;
            Directory.Delete(firmwareFolder, true);
        }

        [Fact]
        public void DriveIsUpgradedWithAFirmwareFileOfTheFolder()
        {
            // Fixed seed, so the header and program bytes repeat on every run.
            var random = new Random(5);
            // The file is a header of FirmwareFile.HeaderLength bytes followed by a 245760-byte
            // program; the drive must receive the two parts separately.
            byte[] header = new byte[FirmwareFile.HeaderLength], program = new byte[245760];
            random.NextBytes(header);
            random.NextBytes(program);
            File.WriteAllBytes(Path.Combine(firmwareFolder, "AC30.bin"), header.Concat(program).ToArray());
            // The folder holds one file, and the manager must list exactly one firmware file from
            // it.
            IFirmwareFile1 firmwareFile = Assert.Single(new DriveFirmwareManager(firmwareFolder, browser).FirmwareFiles);

            IFirmwareUpgrader upgrader = fixture.Factory.CreateDriveFirmwareManager().CreateFirmwareUpgrader();
            Assert.True(upgrader.GotoBootMode(true));
            // The ping that GotoBootMode sends has answered by now, and leaves boot mode confirmed.
            Thread.Sleep(500);
            Assert.Equal(FwUpgraderState.BootModeConfirmed, upgrader.FwUpgraderState);
            upgrader.SendFwStream(firmwareFile);
            // WaitFor returns the upgrader once the state is DONE; after 10 s without it, the
            // assert inside WaitFor fails the test.
            WaitFor(() => upgrader.FwUpgraderState == FwUpgraderState.DONE ? upgrader : null);

            Assert.Equal(DriveState.DONE, upgrader.DriveState);
            StandInDrive drive = fixture.Drive1;
            Assert.Equal(header, drive.FirmwareHeader);
            Assert.Equal(program, drive.FirmwareProgram);
            // The request: "Flash Upgrade" and the program size in ASCII, each null-padded to 64 bytes.
            Assert.Equal(Encoding.ASCII.GetBytes("Flash Upgrade").Concat(new byte[51]), drive.FlashRequest.Take(64));
            Assert.Equal(Encoding.ASCII.GetBytes("245760").Concat(new byte[58]), drive.FlashRequest.Skip(64));
        }

        [Fact]
        public void DriveThatStaysRunningIsNotInBootMode()
        {
            fixture.Drive1.RefusesBootMode = true;

            Assert.False(fixture.Factory.CreateDriveFirmwareManager().CreateFirmwareUpgrader().GotoBootMode(true));
        }

        [Fact]
        public void BootModeIsConfirmedOnlyByAReplyToThisRequest()
        {
            IFirmwareUpgrader upgrader = fixture.Factory.CreateDriveFirmwareManager().CreateFirmwareUpgrader();
            Assert.True(upgrader.GotoBootMode(true));

            // The drives no longer answer.
            fixture.Network.Dispose();
            try
            {
                // The first call returned true, so true here would mean an earlier reply was
                // counted; with no drive answering it must be false.
                Assert.False(upgrader.GotoBootMode(true));
            }
            finally
            {
                // Restarted even on failure, so other tests find their drives.
                fixture.Network.Start();
            }
        }

        /// <summary>
        /// Polls for up to 10 s until the value is there.
        /// </summary>
        private static T WaitFor<T>(Func<T> value) where T : class
        {
            // Up to 100 polls 100 ms apart. IsAssignableFrom fails on null, so a timeout fails the
            // test.
            for (int i = 0; i < 100 && value() == null; i++)
                Thread.Sleep(100);
            return Assert.IsAssignableFrom<T>(value());
        }
    }
}
