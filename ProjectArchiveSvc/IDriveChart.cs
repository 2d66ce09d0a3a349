using System;
using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Captures time-stamped samples of drive parameters.
    /// </summary>
    public interface IDriveChart : IDisposable
    {
        event EventHandler DataCaptured;
        event EventHandler ScopeCaptureStarted;
        event EventHandler ScopeCaptureStopped;

        bool ScopeCapturing { get; }

        /// <summary>
        /// The drive charted, and the tags of the parameters charted, one channel each.
        /// </summary>
        ISimpleDriveInfo1 Drive { get; set; }
        List<long> ParameterTags { get; set; }

        /// <summary>
        /// The samples gathered since the last DataCaptured, one list per channel, oldest first.
        /// </summary>
        List<List<IChartDataObject>> ChartDataCollection { get; }

        void StartCapture();
        void StopCapture();
    }
}
