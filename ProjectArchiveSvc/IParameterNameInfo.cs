using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// What a drive says about one parameter: its number, name, units and type.
    /// </summary>
    public interface IParameterNameInfo
    {
        long PNO { get; }
        string Name { get; }
        List<string> EnumValues { get; }
    }

    public interface IParameterNameInfo1 : IParameterNameInfo
    {
        string Units { get; }
        string Type { get; }
    }

    public interface IParameterNameInfoCollection
    {
        List<IParameterNameInfo1> ParameterList { get; }
    }
}
