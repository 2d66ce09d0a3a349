using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// One drive's scope: captures its current channels at the sample rate of its sampling and
    /// trigger settings, which are kept on the drive; its channels are kept by its channel
    /// manager, its channel setups and trace files by its own SaveScopeManager.
    /// </summary>
    public class DriveScope : DriveCapture, IDriveScope4, IDisposable
    {
        #region ---- Private members ----

        /// <summary>
        /// Parameter tag on the drive: TRUE while the drive's clock is locked to the network's
        /// (PTP), so that time stamps of several drives compare.
        /// </summary>
        private long PTP_LOCKED = 2000;

        private IDriveParameterService1 parameterService;
        private IScopeSamplingAndTriggerManager samplingManager;
        private IScopeChannelManager channelManager;
        private SaveScopeManager saveScopeDataManager;

        #endregion

        public DriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress, IDriveParameterService1 parameterService, IScopeSamplingAndTriggerManager samplingManager, IScopeChannelManager channelManager)
            : base(parameterService)
        {
            this.ScopeId = scopeId;
            this.ParentDriveName = parentDriveName;
            this.ParentDriveIpAddress = parentDriveIpAddress;
            this.parameterService = parameterService;
            this.samplingManager = samplingManager;
            this.channelManager = channelManager;
        }

        public event EventHandler ScopeChannelsChanged;

        #region ---- Public properties ----

        public uint ScopeId { get; private set; }
        public string ParentDriveName { get; private set; }
        public IPAddress ParentDriveIpAddress { get; private set; }

        /// <summary>
        /// The first ChannelCount channels of the channel manager.
        /// </summary>
        public IEnumerable<IScopeChannel3> CurrentScopeChannels
        {
            get { return channelManager.ScopeChannels.Take((int)ChannelCount).ToList(); }
        }

        /// <summary>
        /// The drive's scope channel count; changing it changes the current channels.
        /// </summary>
        public uint ChannelCount
        {
            get { return samplingManager.NoOfChannels; }
            set
            {
                samplingManager.NoOfChannels = value;
                OnScopeChannelsChanged();
            }
        }

        public uint SampleNumber
        {
            get { return samplingManager.SampleNumber; }
            set { samplingManager.SampleNumber = value; }
        }

        public uint SamplingNumber
        {
            get { return samplingManager.SamplingNumber; }
            set { samplingManager.SamplingNumber = value; }
        }

        public string SampleRateInMilliSeconds
        {
            get { return samplingManager.SampleRateInMs.ToString(); }
        }

        public TimeTickEnum TimeTick
        {
            get { return samplingManager.TimeTick; }
            set { samplingManager.TimeTick = value; }
        }

        public TriggerModeEnum TriggerMode
        {
            get { return samplingManager.TriggerMode; }
            set { samplingManager.TriggerMode = value; }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get { return samplingManager.TriggerDirection; }
            set { samplingManager.TriggerDirection = value; }
        }

        public float TriggerLevel
        {
            get { return samplingManager.TriggerLevel; }
            set { samplingManager.TriggerLevel = value; }
        }

        public uint TriggerOffset
        {
            get { return samplingManager.TriggerOffset; }
            set { samplingManager.TriggerOffset = value; }
        }

        public uint TriggerSource
        {
            get { return samplingManager.TriggerSource; }
            set { samplingManager.TriggerSource = value; }
        }

        public List<uint> TriggerSourceNumbers
        {
            get { return samplingManager.TriggerSourceNumbers; }
        }

        public bool UseFastSampleRate
        {
            get { return samplingManager.UseFastSampleRate; }
            set { samplingManager.UseFastSampleRate = value; }
        }

        /// <summary>
        /// Kept as set: the scope's view model takes them from the first batch of a capture.
        /// </summary>
        public TimeSpan TimeBaseStart { get; set; }
        public TimeSpan TimeBaseResolution { get; set; }

        public XmlDocument DriveMenus
        {
            get { return parameterService.GetDriveMenus(ParentDriveIpAddress); }
        }

        /// <summary>
        /// Whether the drive's web server answers, with its menus.
        /// </summary>
        public bool WebServerEnabled
        {
            get { return DriveMenus.DocumentElement != null; }
        }

        public bool IsPTPLocked
        {
            get
            {
                string value = parameterService.GetParameterValueInfo(ParentDriveIpAddress, PTP_LOCKED).Value;
                return value != null && (value.Trim().ToUpper() == "TRUE" || value.Trim() == "1");
            }
        }

        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (saveScopeDataManager == null)
                    saveScopeDataManager = new SaveScopeManager();
                return saveScopeDataManager;
            }
        }

        #endregion

        #region --- What is captured ---

        protected override IPAddress CaptureIpAddress
        {
            get { return ParentDriveIpAddress; }
        }

        protected override List<long> CaptureTags
        {
            get { return CurrentScopeChannels.Select(c => (long)c.ParameterTag).ToList(); }
        }

        protected override decimal CaptureSampleRateInMs
        {
            get { return samplingManager.SampleRateInMs; }
        }

        #endregion

        #region --- Public methods ---

        public void SetChannel(uint channelNo, long parameterTag, string name)
        {
            channelManager.SetChannel(channelNo, parameterTag, name);
            OnScopeChannelsChanged();
        }

        public void SaveChannelSetupToFile(string channelSetupName)
        {
            SaveScopeDataManager.SaveChannelSetupToFile(CurrentScopeChannels, channelSetupName);
        }

        /// <summary>
        /// Applies the setup selected in SaveScopeDataManager: its channel count goes to the drive
        /// and its channels onto this scope's. Does nothing without a selection.
        /// </summary>
        public void ReadChannelSetupFromFile()
        {
            ISaveChannelSetup setup = SaveScopeDataManager.SelectedSavedChannelSetup;
            if (setup != null)
            {
                List<IScopeChannel2> channels = setup.ScopeChannelList;
                samplingManager.NoOfChannels = (uint)channels.Count;
                channelManager.SetChannels(channels);
                OnScopeChannelsChanged();
            }
        }

        public void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues)
        {
            ((ISaveScopeDataManager1)this.SaveScopeDataManager).SaveScopeData(xValues, yValues, this.CurrentScopeChannels.ToList());
        }

        /// <summary>
        /// The samples of a trace file, one list per channel; scopeDataFileName is empty when no
        /// file was read. This scope's channels stay as they are.
        /// </summary>
        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
            IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels;
            SaveScopeDataManager.ReadScopeDataFromFile(out scopeDataAllChannels, out scopeDataFileName);
            return scopeDataAllChannels;
        }

        #endregion

        #region --- Private methods ---

        private void OnScopeChannelsChanged()
        {
            if (this.ScopeChannelsChanged != null)
                this.ScopeChannelsChanged(this, new EventArgs());
        }

        #endregion
    }
}
