/*
 * Tests which services the factory caches and hands out again, and which it builds anew on every
 * call. The cache tests use the fixture's shared factory. Disposing is tested on a factory of its
 * own.
 */
using System;
using System.Collections.Generic;
using FactoryClass;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// The factory: which services it caches and which it builds anew. Drive scopes are
    /// left out: their channels carry a WPF colour, which does not load here.
    /// </summary>
    [Collection("Drives")]
    public class FactoryTests
    {
        private readonly ProjectArchiveSvcFactory factory;

        public FactoryTests(DrivesFixture fixture)
        {
            factory = fixture.Factory;
        }

        [Fact]
        public void CachedServicesAreTheSameUntilDestroyedThenRebuilt()
        {
            Assert.Same(factory.CreateDriveBrowser(), factory.CreateDriveBrowser());
            Assert.Same(factory.CreateDriveChart(), factory.CreateDriveChart());

            IFileBrowser fileBrowser = factory.CreateFileBrowser();
            IFileTransfer fileTransfer = factory.CreateFileTransfer();
            IDriveFirmwareManager firmwareManager = factory.CreateDriveFirmwareManager();
            Assert.Same(fileBrowser, factory.CreateFileBrowser());
            Assert.Same(fileTransfer, factory.CreateFileTransfer());
            Assert.Same(firmwareManager, factory.CreateDriveFirmwareManager());

            // Destroy drops the cached instance, so the next Create builds a new one.
            factory.DestroyFileBrowser();
            factory.DestroyFileTransfer();
            factory.DestroyDriveFirmwareManager();
            Assert.NotSame(fileBrowser, factory.CreateFileBrowser());
            Assert.NotSame(fileTransfer, factory.CreateFileTransfer());
            Assert.NotSame(firmwareManager, factory.CreateDriveFirmwareManager());
        }

        [Fact]
        public void ParameterServicesSamplingManagersAndMultiDriveScopesAreNewPerCall()
        {
            Assert.NotSame(factory.CreateDriveParameterService(), factory.CreateDriveParameterService());
            // A new sampling manager is built per call, even for the same address.
            Assert.NotSame(factory.CreateScopeSamplingManager(DrivesFixture.Drive1Address), factory.CreateScopeSamplingManager(DrivesFixture.Drive1Address));
            Assert.NotSame(factory.CreateMultiDriveScope(), factory.CreateMultiDriveScope());
        }

        [Fact]
        public void DisposeStopsTheChartAndTheNextChartIsNew()
        {
            // A separate factory, since disposing the shared one would break the rest of the
            // collection.
            var ownFactory = new ProjectArchiveSvcFactory();
            IDriveChart chart = ownFactory.CreateDriveChart();
            chart.Drive = new DriveChartTests.Drive { IpAddress = DrivesFixture.Drive1Address };
            chart.ParameterTags = new List<long> { 101 };
            int stopped = 0;
            chart.ScopeCaptureStopped += (s, e) => stopped++;
            // Started without waiting for data, so Dispose meets a running capture.
            chart.StartCapture();

            ownFactory.Dispose();

            // Dispose stops the capture before returning: the chart is idle and
            // ScopeCaptureStopped fired exactly once.
            Assert.False(chart.ScopeCapturing);
            Assert.Equal(1, stopped);
            // Create still works after Dispose and gives a new chart, because the cached one was
            // dropped.
            Assert.NotSame(chart, ownFactory.CreateDriveChart());
        }
    }
}
