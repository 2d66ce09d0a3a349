// Part of the stand-in for AC30 drives (see Program.cs): the drive's parameter table, which its web
// server (StandInDrive.WebServer.cs) reads and writes.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DriveStandIn
{
    /// <summary>
    /// One parameter of the stand-in drive: what get_params.json tells of it, its value when the
    /// drive starts, and the menu that menus.xml lists it under.
    /// </summary>
    public class StandInParameter
    {
        #region Type codes (as the drive sends them)

        public const string REAL = "0";
        public const string BOOL = "1";
        public const string USINT = "5";
        public const string UINT = "6";
        public const string STRING = "12";
        public const string ENUM = "13";

        #endregion

        public long Tag { get; set; }
        public string Name { get; set; }
        public string Units { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The English names of an ENUM parameter's values; its value is the index into these.
        /// </summary>
        public string[] EnumNames { get; set; }

        public string Menu { get; set; }

        /// <summary>
        /// The parameters of every stand-in drive. The scope tags are those that
        /// ScopeSamplingAndTriggerManager reads and writes; their ENUM names turn into the names of
        /// its enums once spaces become underscores. "PTP Locked" (2000) tells whether the drive's
        /// clock is locked to the network's.
        /// </summary>
        public static readonly List<StandInParameter> Table = new List<StandInParameter>
        {
            new StandInParameter { Tag = 412, Name = "Stack Frequency", Units = "kHz", Type = REAL, Value = "8", Menu = "Scope" },
            new StandInParameter { Tag = 1146, Name = "Scope Channels", Type = USINT, Value = "4", Menu = "Scope" },
            new StandInParameter { Tag = 1165, Name = "Scope Mode", Type = ENUM, Value = "0", Menu = "Scope",
                EnumNames = new[] { "Free Run", "AutoTrig", "ManualTrig", "OneShot", "ContinuousScroll", "Stop" } },
            new StandInParameter { Tag = 1166, Name = "Scope Trigger Source", Type = USINT, Value = "1", Menu = "Scope" },
            new StandInParameter { Tag = 1167, Name = "Scope Trigger Direction", Type = ENUM, Value = "0", Menu = "Scope",
                EnumNames = new[] { "Auto", "Rising" } },
            new StandInParameter { Tag = 1168, Name = "Scope Trigger Level", Units = "%", Type = REAL, Value = "0", Menu = "Scope" },
            new StandInParameter { Tag = 1169, Name = "Scope Trigger Offset", Type = UINT, Value = "0", Menu = "Scope" },
            new StandInParameter { Tag = 1170, Name = "Scope Time Tick", Type = ENUM, Value = "0", Menu = "Scope",
                EnumNames = new[] { "MilliSecond", "ms 10" } },
            new StandInParameter { Tag = 1171, Name = "Scope Sample Numbers", Type = UINT, Value = "4096", Menu = "Scope" },
            new StandInParameter { Tag = 1172, Name = "Scope Sampling Number", Type = UINT, Value = "1", Menu = "Scope" },
            new StandInParameter { Tag = 100, Name = "Speed Setpoint", Units = "%", Type = REAL, Value = "0", Menu = "Motor & Speed" },
            new StandInParameter { Tag = 101, Name = "Motor's Rated Speed", Units = "rpm", Type = REAL, Value = "1450", Menu = "Motor & Speed" },
            new StandInParameter { Tag = 102, Name = "Ramp Time \"Accel\"", Units = "s", Type = REAL, Value = "10", Menu = "Motor & Speed" },
            new StandInParameter { Tag = 300, Name = "Control Strategy", Type = ENUM, Value = "0", Menu = "Motor & Speed",
                EnumNames = new[] { "Volts/Hz", "Sensorless Vector", "Closed Loop Vector" } },
            new StandInParameter { Tag = 200, Name = "Run Enable", Type = BOOL, Value = "FALSE", Menu = "Operator's \"Status\"" },
            new StandInParameter { Tag = 2000, Name = "PTP Locked", Type = BOOL, Value = "TRUE", Menu = "Operator's \"Status\"" },
            new StandInParameter { Tag = 3000, Name = "Firmware Version", Type = STRING, Value = "1.0.0", Menu = "Operator's \"Status\"" }
        };

        /// <summary>
        /// The drive's menus.xml as a drive writes it: attribute values go out as they are, so
        /// quotes, apostrophes and ampersands in names are not escaped.
        /// </summary>
        public static string MenusXml()
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<menus>\r\n");
            foreach (var menu in Table.GroupBy(p => p.Menu))
            {
                xml.Append("<menu name=\"" + menu.Key + "\">\r\n");
                foreach (StandInParameter parameter in menu)
                {
                    xml.Append("<parameter name=\"" + parameter.Name + "\" pno=\"" + parameter.Tag + "\"/>\r\n");
                }
                xml.Append("</menu>\r\n");
            }
            return xml.Append("</menus>\r\n").ToString();
        }
    }
}
