/*
 * Checks how a scope sampling manager for one drive turns its properties into drive parameter
 * values and derived sampling figures. Each test asks the fixture's factory for a fresh manager on
 * the same drive address and sets properties in a set order. It then reads back either the manager
 * or the raw parameters through the parameter service. The tests belong to the Drives collection,
 * so they share one fixture instance and never run in parallel with other tests in that
 * collection.
 */
using System.Net;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// A drive's scope sampling and trigger settings, through the factory's sampling
    /// manager and the drive stand-in's parameters.
    /// </summary>
    [Collection("Drives")]
    public class ScopeSamplingTests
    {
        private readonly IPAddress drive = DrivesFixture.Drive1Address;
        private readonly DrivesFixture fixture;
        private readonly IDriveParameterService3 service;

        public ScopeSamplingTests(DrivesFixture fixture)
        {
            this.fixture = fixture;
            // The factory's service is cast to IDriveParameterService3 to reach
            // Get/SetParameterValue; the cast throws if the factory returns another type.
            service = (IDriveParameterService3)fixture.Factory.CreateDriveParameterService();
        }

        [Fact]
        public void SettingsAreReadFromAndWrittenToTheDrive()
        {
            // This parameter is written before the manager is created, and the test expects
            // SampleNumber to come out as 4096 from it.
            service.SetParameterValue(drive, 1171, "100");
            IScopeSamplingAndTriggerManager manager = fixture.Factory.CreateScopeSamplingManager(drive);

            manager.TriggerMode = TriggerModeEnum.OneShot;
            manager.TriggerLevel = 2.5f;

            Assert.Equal(4096u, manager.SampleNumber);
            Assert.Equal(TriggerModeEnum.OneShot, manager.TriggerMode);
            // OneShot is stored on the drive as the text "3" in parameter 1165, and the trigger
            // level as "2.5" in parameter 1168.
            Assert.Equal("3", service.GetParameterValue(drive, 1165));
            Assert.Equal("2.5", service.GetParameterValue(drive, 1168));
            Assert.Equal(2.5f, manager.TriggerLevel);
        }

        [Fact]
        public void FreeRunWithFiveChannelsSamplesEveryThreeMilliseconds()
        {
            IScopeSamplingAndTriggerManager manager = fixture.Factory.CreateScopeSamplingManager(drive);
            // The tick is set to ms_10 before free run is chosen, yet it reads back as
            // MilliSecond. Five channels then give a sampling number of 3 and a rate of 3 ms.
            manager.TimeTick = TimeTickEnum.ms_10;

            manager.TriggerMode = TriggerModeEnum.Free_Run;
            manager.NoOfChannels = 5;

            Assert.Equal(TimeTickEnum.MilliSecond, manager.TimeTick);
            Assert.Equal(3u, manager.SamplingNumber);
            Assert.Equal(3m, manager.SampleRateInMs);
        }

        [Fact]
        public void TriggeredOutsideMillisecondTicksSamplesAtTheStackFrequency()
        {
            IScopeSamplingAndTriggerManager manager = fixture.Factory.CreateScopeSamplingManager(drive);

            manager.TriggerMode = TriggerModeEnum.AutoTrig;
            // Here the tick is set after a triggered mode is chosen. Outside millisecond ticks the
            // sampling number is 1 and the rate is 1/8 ms.
            manager.TimeTick = TimeTickEnum.ms_10;

            Assert.Equal(1u, manager.SamplingNumber);
            Assert.Equal(1m / 8m, manager.SampleRateInMs);
        }

        [Fact]
        public void FewerChannelsThanTheTriggerSourceResetTheSourceToOne()
        {
            IScopeSamplingAndTriggerManager manager = fixture.Factory.CreateScopeSamplingManager(drive);
            manager.NoOfChannels = 6;
            manager.TriggerSource = 5;

            // With only 4 channels, source 5 is out of range, so it falls back to 1 and the
            // offered sources become 1 to 4.
            manager.NoOfChannels = 4;

            Assert.Equal(1u, manager.TriggerSource);
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, manager.TriggerSourceNumbers);
        }
    }
}
