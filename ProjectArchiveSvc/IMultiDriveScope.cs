/*
 * Versioned interfaces for scopes on several drives at once. Scopes are added and removed per
 * drive, and one capture is started and stopped across all of them. Captured data can be saved to
 * a file or read back. Events report each capture, channel changes and a stopped capture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// The scopes of several drives, keyed by IP address, with one combined channel list.
    /// </summary>
    public interface IMultiDriveScope : IDisposable
    {
        event EventHandler DataCaptured;
        event EventHandler ScopeChannelsChanged;
        event EventHandler ScopeCaptureStopped;

        ObservableCollection<IScopeChannel> ChannelCollection { get; }
        bool IsPTPLocked { get; }
        Dictionary<string, IDriveScope1> Scopes { get; }
        bool ScopeCapturing { get; }

        IDriveScope1 AddScope(ISimpleDriveInfo1 drive);
        void RemoveScope(IDriveScope1 driveScope);
        void StartCapture();
        void StopCapture();
        /// <summary>
        /// Gives one sample sequence per channel, and the file's name through the out parameter.
        /// </summary>
        IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName);
        void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues);
    }

    public interface IMultiDriveScope1 : IMultiDriveScope
    {
    }

    public interface IMultiDriveScope2 : IMultiDriveScope1
    {
    }

    public interface IMultiDriveScope3 : IMultiDriveScope2
    {
        void CreateSpecialScopeVariablesFile();
    }
}
