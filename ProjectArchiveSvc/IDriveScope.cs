using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// The scope of one drive: its capture of the current channels.
    /// </summary>
    public interface IDriveScope
    {
        event EventHandler DataCaptured;
        event EventHandler ScopeCaptureStarted;
        event EventHandler ScopeCaptureStopped;
        event EventHandler ScopeChannelsChanged;

        uint ScopeId { get; }
        string ParentDriveName { get; }
        IPAddress ParentDriveIpAddress { get; }
        bool ScopeCapturing { get; }

        /// <summary>
        /// The samples of the last batch, one list per current channel, oldest first.
        /// </summary>
        List<List<IChartDataObject>> ChartDataCollection { get; }

        void StartCapture();
        void StopCapture();
    }

    /// <summary>
    /// The scope's sampling and trigger settings, kept on the drive.
    /// </summary>
    public interface IDriveScope1 : IDriveScope
    {
        uint ChannelCount { get; set; }
        uint SampleNumber { get; set; }
        uint SamplingNumber { get; set; }
        string SampleRateInMilliSeconds { get; }
        TimeTickEnum TimeTick { get; set; }
        TriggerModeEnum TriggerMode { get; set; }
        TriggerDirectionEnum TriggerDirection { get; set; }
        float TriggerLevel { get; set; }
        uint TriggerOffset { get; set; }
        uint TriggerSource { get; set; }
        List<uint> TriggerSourceNumbers { get; }
        bool UseFastSampleRate { get; set; }
        TimeSpan TimeBaseStart { get; set; }
        TimeSpan TimeBaseResolution { get; set; }
        XmlDocument DriveMenus { get; }
        bool WebServerEnabled { get; }
        bool IsPTPLocked { get; }
    }

    /// <summary>
    /// Channel setups and trace files.
    /// </summary>
    public interface IDriveScope2 : IDriveScope1
    {
        ISaveScopeDataManager SaveScopeDataManager { get; }

        void SaveChannelSetupToFile(string channelSetupName);
        void ReadChannelSetupFromFile();
        IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName);
    }

    public interface IDriveScope3 : IDriveScope2
    {
        void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues);
    }

    public interface IDriveScope4 : IDriveScope3
    {
        IEnumerable<IScopeChannel3> CurrentScopeChannels { get; }

        void SetChannel(uint channelNo, long parameterTag, string name);
    }
}
