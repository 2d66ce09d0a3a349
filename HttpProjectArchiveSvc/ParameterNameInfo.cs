using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// What a drive's get_params.json says about one parameter (asked for as tag + 20000). Type
    /// holds the drive's numeric type code until DriveParameterService maps it to a type name.
    /// </summary>
    public class ParameterNameInfo : IParameterNameInfo1
    {
        public long PNO { get; set; }
        public string Name { get; set; }
        public string Units { get; set; }
        public string Type { get; set; }
        public List<string> EnumValues { get; set; }
    }

    /// <summary>
    /// The reply of get_params.json for name info: {"Parameters":[...]}, one entry per number
    /// asked for, in the order asked.
    /// </summary>
    public class ParameterNameInfoCollection : IParameterNameInfoCollection
    {
        /// <summary>
        /// The name the drive gives a tag that it does not have.
        /// </summary>
        public const string INVALID_TAG_NAME = "Invalid Tag";

        private List<IParameterNameInfo1> parameterList = new List<IParameterNameInfo1>();

        /// <summary>
        /// The list as it is in the JSON; it holds the same entries as ParameterList.
        /// </summary>
        public List<ParameterNameInfo> Parameters
        {
            get { return parameterList.Cast<ParameterNameInfo>().ToList(); }
            set { parameterList = new List<IParameterNameInfo1>(value); }
        }

        [ScriptIgnore]
        public List<IParameterNameInfo1> ParameterList
        {
            get { return parameterList; }
        }

        public void AddParameters(IEnumerable<IParameterNameInfo1> parameters)
        {
            parameterList.AddRange(parameters);
        }

        /// <summary>
        /// Stands for a tag that the drive does not have or that could not be read.
        /// </summary>
        public static IParameterNameInfo1 GetInvalidParameter(long tag)
        {
            return new ParameterNameInfo { PNO = tag, Name = INVALID_TAG_NAME, Units = string.Empty, Type = string.Empty, EnumValues = new List<string>() };
        }
    }
}
