using System;
using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// A parameter's value as the drive sends it.
    /// </summary>
    public interface IParameterValueInfo
    {
        string Value { get; set; }
    }

    public interface IParameterValueInfo1 : IParameterValueInfo
    {
        TimeSpan Time_Stamp { get; }
    }

    /// <summary>
    /// Eng is the English text of an enumerated value.
    /// </summary>
    public interface IParameterValueInfo2 : IParameterValueInfo1
    {
        string Eng { get; }
    }

    public interface IParameterValueInfoCollection
    {
        List<IParameterValueInfo> ParameterList { get; }

        void AddParameters(IEnumerable<IParameterValueInfo> parameters);
    }
}
