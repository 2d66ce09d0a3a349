using System;
using System.Net;
using DriveStandIn;
using FactoryClass;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// Two stand-in drives, at 127.0.0.2 and 127.0.0.3, and the program's factory, shared by every
    /// test that talks to a drive. The tests run inside a network namespace that holds only
    /// loopback (see tests/run).
    /// </summary>
    public class DrivesFixture : IDisposable
    {
        public static readonly IPAddress Drive1Address = IPAddress.Parse("127.0.0.2");
        public static readonly IPAddress Drive2Address = IPAddress.Parse("127.0.0.3");

        public DrivesFixture()
        {
            Network = new StandInNetwork(new[] { Drive1Address, Drive2Address });
            Network.Start();
            Factory = new ProjectArchiveSvcFactory();
        }

        public StandInNetwork Network { get; private set; }
        public ProjectArchiveSvcFactory Factory { get; private set; }

        public StandInDrive Drive1
        {
            get { return Network.Drives[0]; }
        }

        public void Dispose()
        {
            Factory.Dispose();
            Network.Dispose();
        }
    }

    [CollectionDefinition("Drives")]
    public class DrivesCollection : ICollectionFixture<DrivesFixture>
    {
    }
}
