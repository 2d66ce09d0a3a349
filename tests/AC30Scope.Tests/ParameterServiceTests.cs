using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using ProjectArchiveSvc;
using Xunit;

namespace AC30Scope.Tests
{
    /// <summary>
    /// Drive parameters over HTTP, through the factory's parameter service and the drive
    /// stand-in's web server.
    /// </summary>
    [Collection("Drives")]
    public class ParameterServiceTests
    {
        private static readonly IPAddress NoDrive = IPAddress.Parse("127.0.0.9");
        private readonly IPAddress drive = DrivesFixture.Drive1Address;
        private readonly IDriveParameterService3 service;

        public ParameterServiceTests(DrivesFixture fixture)
        {
            service = (IDriveParameterService3)fixture.Factory.CreateDriveParameterService();
        }

        [Fact]
        public void ValueSetReadsBackWithTheDrivesTimeStamp()
        {
            // Written as a string and expected back as the same string.
            service.SetParameterValue(drive, 100, "42.5");

            TimeSpan timeStamp;
            Assert.Equal("42.5", service.GetParameterValueWithTimeStamp(drive, 100, out timeStamp));
            Assert.True(timeStamp > TimeSpan.Zero);
            Assert.Equal("42.5", service.GetParameterValue(drive, 100));
        }

        [Fact]
        public void NameInfoGivesNameUnitsAndTheNameOfItsTypeCode()
        {
            var info = (IParameterNameInfo1)service.GetParameterNameInfo(drive, 412);

            Assert.Equal("Stack Frequency", info.Name);
            Assert.Equal("kHz", info.Units);
            // Type is the name of the parameter's type code, here REAL.
            Assert.Equal("REAL", info.Type);
        }

        [Fact]
        public void AllParameterNamesCoverBothRanges()
        {
            // Tags 412 and 3000 lie in different ranges, and the dictionary must name both.
            var names = service.GetAllParameterNames(drive);

            Assert.Equal("Stack Frequency", names[412]);
            Assert.Equal("Firmware Version", names[3000]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MoreThanThirtyTagsAreReadInBatchesInOrder(bool withTimeStamp)
        {
            // The drive answers at most 30 numbers per request, so 35 tags need two requests.
            var tags = Enumerable.Range(0, 35).Select(i => i % 2 == 0 ? 1171L : 412L).ToList();

            var values = (withTimeStamp ? service.GetParameterValueInfosWithTimeStamp(drive, tags) : service.GetParameterValueInfos(drive, tags)).ParameterList;

            // Compared position by position: 4096 for each 1171 and 8 for each 412.
            Assert.Equal(tags.Select(t => t == 1171 ? "4096" : "8"), values.Select(v => v.Value));
            // Both ask for the values with the 10000 offset, and so both get the drive's time stamp.
            Assert.True(values.All(v => ((IParameterValueInfo1)v).Time_Stamp > TimeSpan.Zero));
        }

        [Fact]
        public void UnknownTagOrNoDriveGivesTheInvalidParameter()
        {
            // Both 4999 and 5000 fall back to the Invalid Tag name, as does any tag asked of an
            // address with no drive.
            Assert.Equal("Invalid Tag", service.GetParameterNameInfo(drive, 4999).Name);
            Assert.Equal("Invalid Tag", service.GetParameterNameInfo(drive, 5000).Name);
            Assert.Equal("Invalid Tag", service.GetParameterNameInfo(NoDrive, 412).Name);
            Assert.Null(service.GetParameterValueInfo(drive, 4999).Value);
            // A plain value read from no drive gives an empty string, while the info forms below
            // give a null Value.
            Assert.Equal(string.Empty, service.GetParameterValue(NoDrive, 412));
            // Still one info per requested tag when the drive gives no answer.
            Assert.Null(Assert.Single(service.GetParameterValueInfos(NoDrive, new List<long> { 412 }).ParameterList).Value);
        }

        [Fact]
        public void ScopeAndSymbolVariablesGetMadeUpNamesWithoutARequest()
        {
            // Built from the tag number: 6000 gives Scope Var 6000 and 10001 gives Symbol Var
            // 10001, even where no drive answers.
            Assert.Equal("Scope Var 6000", service.GetParameterNameInfo(NoDrive, 6000).Name);
            Assert.Equal("Symbol Var 10001", service.GetParameterNameInfo(NoDrive, 10001).Name);
        }

        [Fact]
        public void EnumValueIsGivenInEnglish()
        {
            // Enum parameters are written and read as their index in string form.
            service.SetParameterValue(drive, 300, "2");

            Assert.Equal("2", service.GetParameterValue(drive, 300));
            Assert.Equal("Closed Loop Vector", service.GetEnumParameterValueInEnglish(drive, 300));
            // The list of names is indexed by that value, so entry 2 matches the English text.
            Assert.Equal("Closed Loop Vector", service.GetEnumParameterValues(drive, 300)[2]);
        }

        [Fact]
        public void MenusWithQuotesApostrophesAndAmpersandsLoadAsXml()
        {
            XmlDocument menus = service.GetDriveMenus(drive);

            // The document's second top-level node must have three children, the last named
            // Operator's Status with its apostrophe intact.
            Assert.Equal(3, menus.ChildNodes[1].ChildNodes.Count);
            Assert.Equal("Operator's Status", menus.ChildNodes[1].ChildNodes[2].Attributes["name"].Value);
            // Double quotes in the XPath let the name carry an apostrophe; the pno attribute pins
            // the match to tag 101.
            Assert.NotNull(menus.SelectSingleNode("//parameter[@name=\"Motor's Rated Speed\" and @pno='101']"));
            Assert.NotNull(menus.SelectSingleNode("//parameter[@name='Ramp Time Accel' and @pno='102']"));
        }
    }
}
