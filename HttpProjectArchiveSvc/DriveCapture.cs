using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// The capture shared by the drive chart and the drive scope: on its own thread it polls the
    /// time-stamped values of some parameters of one drive, in one batched request each time, and
    /// hands the samples out in batches with DataCaptured. A drive that stops answering ends the
    /// capture as StopCapture does.
    /// </summary>
    public abstract class DriveCapture : IDisposable
    {
        #region ---- Private members ----

        /// <summary>
        /// Time between two DataCaptured events; each hands out every sample polled since the last.
        /// </summary>
        private const int DATA_CAPTURED_INTERVAL_MS = 100;

        private IDriveParameterService parameterService;
        private readonly object captureLock = new object();

        /// <summary>
        /// The thread of the running capture, null when none runs. A thread that is no longer this
        /// one has been stopped, and ends after its current poll without raising anything more.
        /// </summary>
        private volatile Thread captureThread;

        #endregion

        protected DriveCapture(IDriveParameterService parameterService)
        {
            this.parameterService = parameterService;
            this.ChartDataCollection = new List<List<IChartDataObject>>();
        }

        #region ---- Public properties ----

        public event EventHandler DataCaptured;
        public event EventHandler ScopeCaptureStarted;
        public event EventHandler ScopeCaptureStopped;

        public bool ScopeCapturing
        {
            get { return captureThread != null; }
        }

        /// <summary>
        /// The last batch handed out, one list per channel, oldest first; a new list each batch, so
        /// a reader never sees it change.
        /// </summary>
        public List<List<IChartDataObject>> ChartDataCollection { get; private set; }

        #endregion

        #region --- What is captured ---

        /// <summary>
        /// The drive polled; read when a capture starts.
        /// </summary>
        protected abstract IPAddress CaptureIpAddress { get; }

        /// <summary>
        /// The tags polled, one channel each; read when a capture starts.
        /// </summary>
        protected abstract List<long> CaptureTags { get; }

        /// <summary>
        /// Time between two polls; read when a capture starts.
        /// </summary>
        protected abstract decimal CaptureSampleRateInMs { get; }

        #endregion

        #region --- Public methods ---

        /// <summary>
        /// Returns at once; the capture runs on its own thread. Does nothing while capturing.
        /// </summary>
        public void StartCapture()
        {
            IPAddress ipAddress = CaptureIpAddress;
            List<long> tags = new List<long>(CaptureTags);
            TimeSpan pollInterval = TimeSpan.FromMilliseconds((double)CaptureSampleRateInMs);
            Thread thread = new Thread(() => Capture(ipAddress, tags, pollInterval)) { IsBackground = true, Name = "Drive capture " + ipAddress };

            lock (captureLock)
            {
                if (captureThread != null)
                    return;
                captureThread = thread;
            }

            // Raised before the thread starts, so a drive that does not answer is seen stopping
            // only after it was seen starting.
            if (this.ScopeCaptureStarted != null)
                this.ScopeCaptureStarted(this, new EventArgs());
            thread.Start();
        }

        public void StopCapture()
        {
            EndCapture(captureThread);
        }

        public virtual void Dispose()
        {
            StopCapture();
        }

        #endregion

        #region --- Private methods ---

        /// <summary>
        /// Ends the capture run by thread, if it still runs, and raises ScopeCaptureStopped once.
        /// </summary>
        private void EndCapture(Thread thread)
        {
            lock (captureLock)
            {
                if (thread == null || captureThread != thread)
                    return;
                captureThread = null;
            }

            if (this.ScopeCaptureStopped != null)
                this.ScopeCaptureStopped(this, new EventArgs());
        }

        private void Capture(IPAddress ipAddress, List<long> tags, TimeSpan pollInterval)
        {
            List<ByteEntry> entries = new List<ByteEntry>();
            Stopwatch sinceDataCaptured = Stopwatch.StartNew();

            while (captureThread == Thread.CurrentThread)
            {
                Stopwatch sincePoll = Stopwatch.StartNew();
                ByteEntry entry = Poll(ipAddress, tags);
                if (entry == null)
                {
                    EndCapture(Thread.CurrentThread);
                    return;
                }
                entries.Add(entry);

                // At least two samples a batch: a scope takes its time base from the first two.
                if (sinceDataCaptured.ElapsedMilliseconds >= DATA_CAPTURED_INTERVAL_MS && entries.Count >= 2)
                {
                    entries.Sort();
                    this.ChartDataCollection = ToChartDataCollection(entries, tags.Count);
                    entries = new List<ByteEntry>();
                    sinceDataCaptured.Restart();

                    if (captureThread == Thread.CurrentThread && this.DataCaptured != null)
                        this.DataCaptured(this, new EventArgs());
                }

                TimeSpan wait = pollInterval - sincePoll.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// One batched request for all the tags, made into one entry: the drive's time stamp and
        /// one value per tag. Null when the drive gives no value for any tag.
        /// </summary>
        private ByteEntry Poll(IPAddress ipAddress, List<long> tags)
        {
            List<IParameterValueInfo> values;
            try
            {
                // A drive that does not answer gives the invalid parameter, with no value, for every
                // tag; a reply that is not JSON makes the service throw.
                values = parameterService.GetParameterValueInfosWithTimeStamp(ipAddress, tags).ParameterList;
            }
            catch (Exception)
            {
                return null;
            }
            if (values.Count != tags.Count || values.All(v => v.Value == null))
                return null;

            ByteEntry entry = new ByteEntry(((IParameterValueInfo1)values[0]).Time_Stamp);
            foreach (IParameterValueInfo value in values)
            {
                entry.Values.Add(ToSample(value.Value));
            }
            return entry;
        }

        /// <summary>
        /// A drive value as a number: BOOL values are 0 or 1; anything else that is not a number
        /// (an unknown tag, text) is NaN, which is handed out as no sample.
        /// </summary>
        private static float ToSample(string value)
        {
            float sample;
            bool flag;
            if (Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out sample))
                return sample;
            if (Boolean.TryParse(value, out flag))
                return flag ? 1 : 0;
            return Single.NaN;
        }

        private static List<List<IChartDataObject>> ToChartDataCollection(List<ByteEntry> entries, int channelCount)
        {
            List<List<IChartDataObject>> chartDataCollection = new List<List<IChartDataObject>>();
            for (int channel = 0; channel < channelCount; channel++)
            {
                chartDataCollection.Add(entries.Select(e => (IChartDataObject)new ChartDataObject
                {
                    TimeStamp = e.TimeStamp,
                    Value = Single.IsNaN(e.Values[channel]) ? (float?)null : e.Values[channel]
                }).ToList());
            }
            return chartDataCollection;
        }

        #endregion
    }
}
