using System;
using System.Windows.Media;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// One channel of a drive's scope: the drive parameter it shows and how it is drawn.
    /// </summary>
    public interface IScopeChannel
    {
        /// <summary>
        /// Zero-based; ChannelNo is Index + 1.
        /// </summary>
        uint Index { get; set; }
        uint ChannelNo { get; }
        string Name { get; set; }
        string Units { get; set; }
        string ParentDriveName { get; set; }
    }

    public interface IScopeChannel1 : IScopeChannel
    {
        uint ParameterTag { get; set; }
        string ParameterType { get; set; }
    }

    public interface IScopeChannel2 : IScopeChannel1
    {
        bool AutoScale { get; set; }
        double Max { get; set; }
        double Min { get; set; }
        uint LineWidth { get; set; }
    }

    public interface IScopeChannel3 : IScopeChannel2
    {
        event EventHandler ChannelChanged;

        Color Color { get; set; }
    }
}
