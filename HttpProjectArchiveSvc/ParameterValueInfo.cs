using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// A parameter's value as a drive's get_params.json sends it (asked for as tag + 10000): the
    /// value, the English text Eng of an enumerated value, and the drive's time stamp.
    /// </summary>
    public class ParameterValueInfo : IParameterValueInfo2
    {
        public string Value { get; set; }
        public string Eng { get; set; }

        /// <summary>
        /// The time stamp as the JSON holds it, a time span written as text such as
        /// "00:00:01.2340000"; empty when the drive sent none. JavaScriptSerializer writes a
        /// TimeSpan as an object that it cannot read back, so the text is kept here and parsed
        /// for IParameterValueInfo1.
        /// </summary>
        public string Time_Stamp { get; set; }

        TimeSpan IParameterValueInfo1.Time_Stamp
        {
            get { return String.IsNullOrEmpty(Time_Stamp) ? TimeSpan.Zero : TimeSpan.Parse(Time_Stamp, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Sets the time stamp in the form that the JSON holds.
        /// </summary>
        public void SetTimeStamp(TimeSpan timeStamp)
        {
            Time_Stamp = timeStamp.ToString("c", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The reply of get_params.json for values: {"Parameters":[...]}, one entry per number asked
    /// for, in the order asked.
    /// </summary>
    public class ParameterValueInfoCollection : IParameterValueInfoCollection
    {
        private List<IParameterValueInfo> parameterList = new List<IParameterValueInfo>();

        /// <summary>
        /// The list as it is in the JSON; it holds the same entries as ParameterList.
        /// </summary>
        public List<ParameterValueInfo> Parameters
        {
            get { return parameterList.Cast<ParameterValueInfo>().ToList(); }
            set { parameterList = new List<IParameterValueInfo>(value); }
        }

        [ScriptIgnore]
        public List<IParameterValueInfo> ParameterList
        {
            get { return parameterList; }
        }

        public void AddParameters(IEnumerable<IParameterValueInfo> parameters)
        {
            parameterList.AddRange(parameters);
        }

        /// <summary>
        /// Stands for a tag that the drive does not have or that could not be read: it has no value.
        /// </summary>
        public static IParameterValueInfo2 GetInvalidParameter(long tag)
        {
            return new ParameterValueInfo();
        }
    }
}
