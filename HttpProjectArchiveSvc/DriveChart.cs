using System;
using System.Collections.Generic;
using System.Net;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// Charts some parameters of one drive, one channel each. The factory builds it before any
    /// drive is chosen, so the drive and the tags are set afterwards, before StartCapture.
    /// </summary>
    public class DriveChart : DriveCapture, IDriveChart
    {
        /// <summary>
        /// Time between two polls of the drive.
        /// </summary>
        private const int CHART_SAMPLE_RATE_MS = 10;

        public DriveChart(IDriveParameterService parameterService, ISimpleDriveInfo1 drive)
            : base(parameterService)
        {
            this.Drive = drive;
            this.ParameterTags = new List<long>();
        }

        #region ---- Public properties ----

        public ISimpleDriveInfo1 Drive { get; set; }

        public List<long> ParameterTags { get; set; }

        #endregion

        #region --- What is captured ---

        /// <summary>
        /// Null without a drive, which ends a capture at once.
        /// </summary>
        protected override IPAddress CaptureIpAddress
        {
            get { return this.Drive == null ? null : this.Drive.IpAddress; }
        }

        protected override List<long> CaptureTags
        {
            get { return this.ParameterTags; }
        }

        protected override decimal CaptureSampleRateInMs
        {
            get { return CHART_SAMPLE_RATE_MS; }
        }

        #endregion
    }
}
