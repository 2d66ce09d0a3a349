using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DriveStandIn;
using HttpProjectArchiveSvc.DctEthernetComms;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// Finding drives, selecting, winking and changing their network settings over UDP, through
    /// the factory's drive browser and the drive stand-in's UDP side.
    /// </summary>
    [Collection("Drives")]
    public class DriveBrowserTests
    {
        private readonly DrivesFixture fixture;
        /// <summary>
        /// Not readonly, because UpdateDriveSettingsChangesTheDriveAndANewScanListsIt replaces it
        /// with a newly created browser.
        /// </summary>
        private IDriveBrowser3 browser;

        public DriveBrowserTests(DrivesFixture fixture)
        {
            this.fixture = fixture;
            // The factory caches its browser until DestroyDriveBrowser, so tests in the collection
            // share one instance and its DriveList.
            browser = (IDriveBrowser3)fixture.Factory.CreateDriveBrowser();
            // Reset in every test, since WithScanSubNetTheSubnetIsScannedToo turns it on in the
            // shared browser.
            browser.ScanSubNet = false;
        }

        private StandInDrive Drive2
        {
            get { return fixture.Network.Drives[1]; }
        }

        [Fact]
        public void FindDrivesListsEachDriveOnceWithItsDetails()
        {
            browser.FindDrives();

            ISimpleDriveInfo3 found = WaitForDrive(fixture.Drive1.MacIdString);
            Assert.Equal("Drive1", found.DriveName);
            Assert.Equal(DrivesFixture.Drive1Address, found.IpAddress);
            Assert.Equal(fixture.Drive1.MacId, found.MacId);
            Assert.Equal(fixture.Drive1.FirmwareVersion, found.Firmware);
            WaitForDrive(Drive2.MacIdString);
            // Gives late or repeated replies time to arrive, so a drive listed twice would push
            // the count to 3.
            Thread.Sleep(200);
            // ToArray snapshots the observable list, which can still change while replies come in.
            Assert.Equal(2, browser.DriveList.ToArray().Length);
        }

        [Fact]
        public void WithScanSubNetTheSubnetIsScannedToo()
        {
            int directScans = fixture.Drive1.DirectScans;
            browser.ScanSubNet = true;
            browser.SubnetToScan = "127.0.0.0";
            browser.FindDrives();

            Assert.True(WaitFor(() => fixture.Drive1.DirectScans > directScans));
            // The drive answered both the broadcast and its own scan, and is listed once.
            WaitForDrive(Drive2.MacIdString);
            Thread.Sleep(200);
            Assert.Single(browser.DriveList.ToArray(), d => d.IpAddress.Equals(DrivesFixture.Drive1Address));
        }

        [Fact]
        public void ADisposedBrowserOfAnotherFactoryLeavesThisOneFindingDrives()
        {
            browser.FindDrives();
            WaitForDrive(Drive2.MacIdString);
            // A second factory whose browser is built and disposed at once; the following
            // FindDrives must still get replies in this browser.
            using (var other = new FactoryClass.ProjectArchiveSvcFactory())
            {
                other.CreateDriveBrowser();
            }

            browser.FindDrives();
            WaitForDrive(Drive2.MacIdString);
        }

        [Fact]
        public void SelectingADriveListsItsSettingsAndRaisesOnDriveSelected()
        {
            fixture.Drive1.FirmwareVersion = "2.3.0";
            try
            {
                browser.FindDrives();
                // A major version above 1 serves the file browser, whatever its minor version.
                Assert.True(((SimpleDriveInfo)WaitForDrive(fixture.Drive1.MacIdString)).FileBrowserSupported);
            }
            finally
            {
                fixture.Drive1.FirmwareVersion = "1.12.1";
            }
            ISimpleDriveInfo3 drive = WaitForDrive(Drive2.MacIdString);
            bool raised = false;
            // The settings are checked inside the handler, which proves they already belong to the
            // new drive when the event fires.
            EventHandler handler = (s, e) => raised = browser.SelectedDriveAllSettingsKVP.Contains(new KeyValuePair<string, string>("MacIdString", Drive2.MacIdString));
            browser.OnDriveSelected += handler;
            try
            {
                browser.SelectedDrive = drive;
            }
            finally
            {
                // Removed because the browser is shared and outlives this test.
                browser.OnDriveSelected -= handler;
            }

            Assert.True(raised);
            // ToDictionary throws on a repeated key, so this also checks that each setting is
            // listed once.
            var settings = browser.SelectedDriveAllSettingsKVP.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            Assert.Equal("Drive2", settings["DriveName"]);
            Assert.Equal("127.0.0.3", settings["IpAddress"]);
            Assert.Equal("255.0.0.0", settings["Subnet"]);
            // Firmware 1.12 is past 1.11, so the drive's file browser is supported.
            Assert.Equal("True", settings["FileBrowserSupported"]);
        }

        [Fact]
        public void WinkDriveMakesThatDriveWink()
        {
            // Zeroed first, so a 10 seen below comes from this wink and not an earlier one.
            fixture.Drive1.WinkSeconds = 0;
            Drive2.WinkSeconds = 0;
            browser.FindDrives();

            browser.WinkDrive(WaitForDrive(Drive2.MacIdString));

            // Only Drive2 must show the wink; Drive1 staying at 0 proves the command went to one
            // drive.
            Assert.True(WaitFor(() => Drive2.WinkSeconds == 10));
            Assert.Equal(0, fixture.Drive1.WinkSeconds);
        }

        [Fact]
        public void UpdateDriveSettingsChangesTheDriveAndANewScanListsIt()
        {
            var newAddress = IPAddress.Parse("127.0.0.4");
            browser.FindDrives();
            ISimpleDriveInfo3 drive = WaitForDrive(Drive2.MacIdString);
            // A browser made anew has its own adapter addresses, equal to those of the drive found
            // before.
            fixture.Factory.DestroyDriveBrowser();
            browser = (IDriveBrowser3)fixture.Factory.CreateDriveBrowser();
            browser.FindDrives();
            WaitForDrive(Drive2.MacIdString);
            try
            {
                drive.DriveName = "Renamed";
                drive.IpAddress = newAddress;
                drive.Gateway = IPAddress.Parse("127.0.0.1");
                // The drive is named by its address before the change. Passing true asks for
                // saving, seen below through SettingsSaved.
                browser.UpdateDriveSettings(drive, DrivesFixture.Drive2Address, true);

                // A new reply, not the info changed above.
                Assert.True(WaitFor(() => browser.DriveList.ToArray().Cast<ISimpleDriveInfo3>()
                    .Any(d => !ReferenceEquals(d, drive) && d.MacIdString == Drive2.MacIdString && d.IpAddress.Equals(newAddress) && d.DriveName == "Renamed")));
                Assert.Equal(newAddress, Drive2.IpAddress);
                Assert.Equal(IPAddress.Parse("127.0.0.1"), Drive2.Gateway);
                Assert.True(Drive2.SettingsSaved);
            }
            finally
            {
                Drive2.Stop();
                Drive2.IpAddress = DrivesFixture.Drive2Address;
                Drive2.Name = "Drive2";
                Drive2.Gateway = IPAddress.Any;
                Drive2.Start();
            }
        }

        /// <summary>
        /// The drive with this MAC once it has answered; fails after 2 s.
        /// </summary>
        private ISimpleDriveInfo3 WaitForDrive(string macIdString)
        {
            // ToArray before searching, as the list can change while replies arrive.
            Func<ISimpleDriveInfo3> find = () => browser.DriveList.ToArray().Cast<ISimpleDriveInfo3>().FirstOrDefault(d => d.MacIdString == macIdString);
            Assert.True(WaitFor(() => find() != null), "No reply from " + macIdString);
            // Searched again, because WaitFor keeps only a bool, not the drive found.
            return find();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Up to 40 polls 50 ms apart, about 2 s, then one more check whose result is returned.
            // A condition that turns true during the last sleep still passes.
            for (int i = 0; i < 40 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }
    }

    /// <summary>
    /// This machine's network adapters through WMI, answered by the WMI stand-in.
    /// </summary>
    public class NetworkAdapterInfoTests
    {
        [Fact]
        public void AdaptersAreListedWithTheirIPv4AddressAndSubnet()
        {
            // Fails unless exactly one adapter has the loopback address, and returns that adapter.
            INetworkAdapter loopback = Assert.Single(NetworkAdapterInfo.EnumerateAllNetworkAdaptersAsList(), a => IPAddress.Loopback.Equals(a.IpAddress));
            Assert.Equal(IPAddress.Parse("255.0.0.0"), loopback.Subnet);
            // The string form puts each address above its subnet mask, separated by
            // Environment.NewLine.
            Assert.Contains("127.0.0.1" + Environment.NewLine + "255.0.0.0", NetworkAdapterInfo.EnumerateAllNetworkAdapters());
        }

        [Fact]
        public void GetIPv4AddressFromArrayPicksTheIPv4Entry()
        {
            // The link-local IPv6 entry and the IPv4-mapped IPv6 entry are skipped; only the plain
            // dotted address is picked.
            Assert.Equal("10.0.0.2", NetworkAdapterInfo.GetIPv4AddressFromArray(new[] { "fe80::1%4", "::ffff:10.0.0.1", "10.0.0.2" }));
            // Null gives an empty string rather than an exception.
            Assert.Equal(string.Empty, NetworkAdapterInfo.GetIPv4AddressFromArray(null));
        }
    }
}
