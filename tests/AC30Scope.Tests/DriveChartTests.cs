using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DriveStandIn;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// The drive chart's capture, through the factory's chart and the drive stand-in's web
    /// server. The drive scope captures through the same code.
    /// </summary>
    [Collection("Drives")]
    public class DriveChartTests : IDisposable
    {
        private readonly DrivesFixture fixture;
        private readonly IDriveChart chart;
        /// <summary>
        /// One entry per DataCaptured event. Each entry holds one list per channel in ParameterTags
        /// order, so channel 1 is tag 102.
        /// </summary>
        private readonly List<List<List<IChartDataObject>>> batches = new List<List<List<IChartDataObject>>>();
        /// <summary>
        /// Plain counters bumped by the handlers, read right after StartCapture and StopCapture or
        /// through WaitFor.
        /// </summary>
        private int started, stopped;

        public DriveChartTests(DrivesFixture fixture)
        {
            this.fixture = fixture;
            // The factory caches the chart, so every test here shares one instance.
            chart = fixture.Factory.CreateDriveChart();
            // Only address and name are set; this test's Drive gives null for MacId.
            chart.Drive = new Drive { IpAddress = DrivesFixture.Drive2Address, DriveName = "Drive2" };
            chart.ParameterTags = new List<long> { 101, 102 };
            chart.ScopeCaptureStarted += Chart_ScopeCaptureStarted;
            chart.ScopeCaptureStopped += Chart_ScopeCaptureStopped;
            chart.DataCaptured += Chart_DataCaptured;
        }

        private StandInDrive Drive2
        {
            get { return fixture.Network.Drives[1]; }
        }

        [Fact]
        public void CaptureHandsOutBatchesOfTimeStampedSamplesUntilStopped()
        {
            var parameters = (IDriveParameterService1)fixture.Factory.CreateDriveParameterService();
            // Tag 102 is set to 10 before the capture, so channel 1's first samples hold 10.
            parameters.SetParameterValue(DrivesFixture.Drive2Address, 102, "10");

            chart.StartCapture();
            Assert.Equal(1, started);
            Assert.True(chart.ScopeCapturing);
            // At least two batches, so the order check below can compare across batches.
            Assert.True(WaitFor(() => BatchCount >= 2));
            parameters.SetParameterValue(DrivesFixture.Drive2Address, 102, "7.5");
            // Polls until 7.5 shows up, which proves the capture keeps rereading the drive.
            Assert.True(WaitFor(() => Samples(1).Any(s => s.Value == 7.5f)));
            chart.StopCapture();

            Assert.Equal(1, stopped);
            Assert.False(chart.ScopeCapturing);
            // Count taken after the stop and checked again 300 ms later: no batch may arrive once
            // stopped.
            int batchCount = BatchCount;
            Thread.Sleep(300);
            Assert.Equal(batchCount, BatchCount);
            // Each batch: several samples per channel, the channels sharing their time stamps.
            Assert.All(batches, b =>
            {
                Assert.Equal(2, b.Count);
                Assert.True(b[0].Count >= 2);
                Assert.Equal(b[0].Select(s => s.TimeStamp), b[1].Select(s => s.TimeStamp));
            });
            // Oldest first, within and across batches, in the drive's time.
            List<TimeSpan> timeStamps = Samples(0).Select(s => s.TimeStamp).ToList();
            // Pairs each time stamp with the next one. Every pair must rise strictly, so a
            // repeated stamp also fails.
            Assert.True(timeStamps.Zip(timeStamps.Skip(1), (a, b) => a < b).All(x => x));
            Assert.True(timeStamps.Last() <= Drive2.Now);
            Assert.All(Samples(0), s => Assert.Equal(1450f, s.Value));
            // The value set during the capture follows the one before it, and stays.
            List<float?> values = Samples(1).Select(s => s.Value).ToList();
            Assert.Equal(10f, values[0]);
            // After the leading 10s every value must be 7.5, so the value changes once and never
            // goes back.
            Assert.All(values.SkipWhile(v => v == 10f), v => Assert.Equal(7.5f, v));
        }

        [Fact]
        public void ADriveThatStopsAnsweringEndsTheCapture()
        {
            chart.StartCapture();
            Assert.True(WaitFor(() => BatchCount > 0));
            Drive2.Stop();
            try
            {
                Assert.True(WaitFor(() => stopped == 1));
                Assert.False(chart.ScopeCapturing);
            }
            finally
            {
                // Restarted even on failure, because other tests use Drive2.
                Drive2.Start();
            }
        }

        public void Dispose()
        {
            // Leaves the shared chart idle for the next test, whether or not the test stopped it.
            chart.StopCapture();
            chart.ScopeCaptureStarted -= Chart_ScopeCaptureStarted;
            chart.ScopeCaptureStopped -= Chart_ScopeCaptureStopped;
            chart.DataCaptured -= Chart_DataCaptured;
        }

        private int BatchCount
        {
            get { lock (batches) return batches.Count; }
        }

        private IEnumerable<IChartDataObject> Samples(int channel)
        {
            lock (batches)
                return batches.SelectMany(b => b[channel]).ToList();
        }

        private void Chart_ScopeCaptureStarted(object sender, EventArgs e)
        {
            started++;
        }

        private void Chart_ScopeCaptureStopped(object sender, EventArgs e)
        {
            stopped++;
        }

        private void Chart_DataCaptured(object sender, EventArgs e)
        {
            lock (batches)
                batches.Add(((IDriveChart)sender).ChartDataCollection);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Up to 100 polls 50 ms apart, about 5 s, then one last check.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// Minimal drive info for the chart, reused by FactoryTests.
        /// </summary>
        internal class Drive : ISimpleDriveInfo1
        {
            public byte[] MacId
            {
                get { return null; }
            }

            public IPAddress IpAddress { get; set; }
            public string DriveName { get; set; }
        }
    }
}
