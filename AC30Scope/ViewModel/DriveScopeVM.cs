/*
 * View model that connects a WPF scope window to one drive scope, keeping a channel view model
 * with its own data series and Y axis for each scope channel. The constructor subscribes to the
 * scope's channel, capture start, capture stop and data events and builds the channels. Later
 * channel changes rebuild the channel and axis collections together in UpdateChannels. Commands
 * open modal dialogs bound to this instance and read or save scope data and channel setups through
 * the scope. Most settings properties pass straight through to DriveScope and raise change notices
 * for the display values that depend on them. Dispose detaches from the scope events and should be
 * called before the instance is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml;
using Seldelio.Common.Command;

using System.ComponentModel;

using SciChart.Data.Model;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Numerics;
using SciChart.Charting.Model.DataSeries;
using System.Windows;
using AC30Scope.Views;
using ProjectArchiveSvc;
using System.Windows.Threading;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// Implements IEqualityComparer of its own type, so one instance can compare two scope view
    /// models by the drive behind them.
    /// </summary>
    internal class DriveScopeVM : INotifyPropertyChanged, IDisposable, System.Collections.Generic.IEqualityComparer<DriveScopeVM>
    {
        /// <summary>
        /// Kept in step with yAxes: each channel's YAxis is added and removed together with the
        /// channel.
        /// </summary>
        ObservableCollection<ChannelDataVM> channelDataVMCollection = new ObservableCollection<ChannelDataVM>();
        /// <summary>
        /// The command fields start null and are created on first read of their matching property,
        /// so each property returns the same RelayCommand instance after that.
        /// </summary>
        RelayCommand editScopeTriggerCommand;
        RelayCommand readScopeDataCommand;
        RelayCommand saveScopeDataCommand;
        RelayCommand readChannelSetupCommand;
        RelayCommand saveChannelSetupCommand;
        RelayCommand editScopeChannelsCommand;
        RelayCommand setScopeChannelParameterTagCommand;
        RelayCommand refreshDriveWebAccessCommand;

        List<uint> samplingNumberList;
        ChannelDataVM selectedChannel;
        bool isRubberBandZoom;
        XmlDocument driveMenuXmlDocument;
        string selectedParameterTag;
        string newParameterTag;
        /// <summary>
        /// One-second debounce for the parameter search; it is created in the constructor and only
        /// started when ParameterSearchString is set.
        /// </summary>
        DispatcherTimer parameterSearchDelay;
        AxisCollection yAxes = new AxisCollection();
        /// <summary>
        /// False after a capture starts, true once the first DataCaptured has set TimeBaseStart and
        /// TimeBaseResolution.
        /// </summary>
        bool timeBaseInformationCaptured;
        /// <summary>
        /// Starts empty, so DriveMenus returns the whole menu tree until a search is typed.
        /// </summary>
        string parameterSearchString = "";

        public event EventHandler ScopeChannelsChanged;

        /// <summary>
        /// The scope events are subscribed before InitializeChannels runs, and Dispose removes all
        /// four of them.
        /// </summary>
        public DriveScopeVM(ProjectArchiveSvc.IDriveScope4 driveScope)
        {
            this.DriveScope = driveScope;
            this.DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
            this.DriveScope.ScopeCaptureStarted += DriveScope_ScopeCaptureStarted;
            this.DriveScope.ScopeCaptureStopped += DriveScope_ScopeCaptureStopped;
            this.DriveScope.DataCaptured += DriveScope_DataCaptured;

            // Channels are built from the scope's current channels, numbering their Index from
            // zero in the order the scope lists them.
            InitializeChannels();

            // The timer is created but not started here; only the ParameterSearchString setter
            // starts it.
            parameterSearchDelay = new DispatcherTimer();
            parameterSearchDelay.Interval = new TimeSpan(0, 0, 1);
            parameterSearchDelay.Tick += ParameterSearchDelay_Tick;
        }

        void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            // Every channel is told that capture has ended, and InvalidateCommands then makes the
            // capture-dependent commands re-check whether they can run.
            foreach (ChannelDataVM channelDataVM in this.ChannelDataVMCollection)
		    {
                channelDataVM.ScopeCapturing = false;
		    }

            InvalidateCommands();
        }

     

        void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            // The time base is read only once per capture; later DataCaptured events in the same
            // capture do nothing here.
            if (!timeBaseInformationCaptured)
            {
                // The sender is cast to IDriveScope1, and the first channel must already hold at
                // least two samples for the indexing below to succeed.
                IDriveScope1 driveScope = sender as IDriveScope1;
                TimeBaseStart = driveScope.ChartDataCollection[0][0].TimeStamp;
                // Samples come oldest first, so resolution is the second timestamp minus the
                // first. With 40 ms and 50 ms the result is 10 ms.
                TimeBaseResolution = driveScope.ChartDataCollection[0][1].TimeStamp - TimeBaseStart;
                this.timeBaseInformationCaptured = true;
            }
        }

        void DriveScope_ScopeCaptureStarted(object sender, EventArgs e)
        {
            // Clearing the flag makes the first DataCaptured of this capture recompute the time
            // base.
            this.timeBaseInformationCaptured = false;

            foreach (ChannelDataVM channelDataVM in this.ChannelDataVMCollection)
            {
                channelDataVM.ScopeCapturing = true;
            }

            InvalidateCommands();
        }



        void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            // The channel collection is brought up to date before listeners of this view model's
            // own ScopeChannelsChanged are told.
            UpdateChannels();

            if (this.ScopeChannelsChanged != null)
            {
                this.ScopeChannelsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Brings the channel view models in line with DriveScope.CurrentScopeChannels in two
        /// passes. The first pass removes channels whose number is no longer present, together with
        /// their axes. The second pass adds any new channel at the end and renames the existing
        /// ones. Channels are matched by comparing the view model's ChannelNo string with the scope
        /// channel's ChannelNo converted to a string.
        /// </summary>
        void UpdateChannels()
        {
            // Detached for the length of the rebuild, so a ScopeChannelsChanged raised during it
            // does not re-enter this method. It is attached again at the end.
            this.DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;

            // Walking backwards keeps the remaining indices valid while items are removed from the
            // collection.
            for (int i = this.ChannelDataVMCollection.Count - 1; i >= 0; i--)
            {
                ChannelDataVM channel = this.ChannelDataVMCollection[i];

                if (channel != null)
                {
                    // A channel is dropped when no current scope channel carries its number.
                    if (this.DriveScope.CurrentScopeChannels.Where(ch => ch.ChannelNo.ToString() == channel.ChannelNo).FirstOrDefault() == null)
                    {
                        // Remove axis
                        this.YAxes.Remove(channel.YAxis);

                        // The channel is disposed after its axis is taken out of YAxes and before
                        // it leaves the collection.
                        channel.Dispose();

                        // remove channel
                        this.ChannelDataVMCollection.Remove(channel);
                    }
                }
            }

            foreach (IScopeChannel3 scopeChannel in this.DriveScope.CurrentScopeChannels)
            {
                // Looks up the view model for this scope channel by its number. A miss means the
                // channel is new.
                ChannelDataVM channelDataVM = this.ChannelDataVMCollection.Where(ch => ch.ChannelNo == scopeChannel.ChannelNo.ToString()).FirstOrDefault();

                // update scope channel
                if (channelDataVM == null)
                {
                    channelDataVM = new ChannelDataVM(this.DriveScope.ScopeId, scopeChannel);
                    InstantiateChannelDataSeries(scopeChannel, channelDataVM);
                }
                else
                {
                    // An existing channel keeps its data series and samples. Only the name is
                    // rebuilt, using the same drive:name (units) pattern as SetChannelDataSeries.
                    channelDataVM.DataSeries.SeriesName = scopeChannel.ParentDriveName + ":" + scopeChannel.Name + (String.IsNullOrEmpty(scopeChannel.Units) ? String.Empty : " (" + scopeChannel.Units + ")");
                }
            }

            this.DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
        }

        internal void InitializeChannels()
        {
            uint i = 0;

            // Initialize channels
            foreach (IScopeChannel3 scopeChannel in this.DriveScope.CurrentScopeChannels)
            {
                // Index is written back to the scope channel, so the first channel gets 0, the
                // second 1, and so on.
                scopeChannel.Index = i;
                ChannelDataVM channelDataVM = new ChannelDataVM(this.DriveScope.ScopeId, scopeChannel);
                InstantiateChannelDataSeries(scopeChannel, channelDataVM);
                i++;
            }
        }

        /// <summary>
        /// Order matters: the series is set first, then the channel joins the collection, then its
        /// YAxis joins YAxes, so bound views find a complete channel.
        /// </summary>
        internal void InstantiateChannelDataSeries(IScopeChannel3 scopeChannel, ChannelDataVM channelDataVM)
        {
            SetChannelDataSeries(scopeChannel, channelDataVM);

            this.ChannelDataVMCollection.Add(channelDataVM);

            this.YAxes.Add(channelDataVM.YAxis);
        }

        /// <summary>
        /// Gives the channel its data series, named after its drive, name and units, and its
        /// resampling; the drive chart sets its channels' series the same way.
        /// </summary>
        internal static void SetChannelDataSeries(IScopeChannel3 scopeChannel, ChannelDataVM channelDataVM)
        {
            channelDataVM.DataSeries = new XyDataSeries<TimeSpan, double>() as IDataSeries; // IMPORTANT must be IDataSeries or performance is bad

            // A " (units)" suffix is added only when Units is not null or empty.
            channelDataVM.DataSeries.SeriesName = scopeChannel.ParentDriveName + ":" + scopeChannel.Name + (String.IsNullOrEmpty(scopeChannel.Units) ? String.Empty : " (" + scopeChannel.Units + ")");

            // NOTICE scope max is based on 30 minutes at 1ms update rate otherwise it will match the most common drive parameter update rate for a scope
            if (Environment.Is64BitOperatingSystem)
            {
                // With 1800 * 1000 points at one point per millisecond the buffer holds 30
                // minutes. On a 32-bit system, 900 * 1000 points holds 15 minutes.
                channelDataVM.DataSeries.FifoCapacity = 1800 * 1000;
            }
            else
            {
                channelDataVM.DataSeries.FifoCapacity = 900 * 1000;
            }

            // Auto resampling lets the chart reduce the points it draws for large series.
            channelDataVM.ResamplingMode = ResamplingMode.Auto;
        }

        public ICommand EditScopeTriggerCommand
        {
            get
            {
                if (editScopeTriggerCommand == null)
                {
                    // The command can run only while the scope is not capturing.
                    // InvalidateCommands makes WPF re-check this when capture starts or stops.
                    editScopeTriggerCommand = new RelayCommand(() => this.EditScopeTrigger(), () => this.CanEditScopeTrigger);
                }
                return editScopeTriggerCommand;
            }
        }

        /// <summary>
        /// The dialog is modal and binds to this instance, so trigger settings changed in it go
        /// straight to DriveScope. Once it closes, the trigger-dependent display properties are
        /// announced again.
        /// </summary>
        public void EditScopeTrigger()
        {
            EditTriggerCW editTriggerCW = new EditTriggerCW();
            editTriggerCW.DataContext = this;
            editTriggerCW.ShowDialog();
            OnPropertyChanged("TriggerMode");
            OnPropertyChanged("ShowTriggerSettings");
            OnPropertyChanged("ShowOffset");

            OnPropertyChanged("AutoModeNotSupportedMessage");
        }

        public bool AutoModeNotSupportedMessage
        {
            get
            {
                // True only in AutoTrig mode, so the view can show its notice for that mode.
                return this.TriggerMode == TriggerModeEnum.AutoTrig;
            }
        }

        public bool CanEditScopeTrigger
        {
            get
            {
                return !this.ScopeCapturing;
            }
        }

        #region CAN

        public ICommand EditScopeChannelsCommand
        {
            get
            {
                if (editScopeChannelsCommand == null)
                {
                    editScopeChannelsCommand = new RelayCommand(() => this.EditScopeChannels(), () => this.CanEditScopeChannels);
                }
                return editScopeChannelsCommand;
            }
        }

        /// <summary>
        /// Opens only while not capturing, even though CanEditScopeChannels always allows the
        /// command to run.
        /// </summary>
        public void EditScopeChannels()
        {
            if (!this.ScopeCapturing)
            {
                EditChannelsCW wnd = new EditChannelsCW();
                // The first channel is preselected so the dialog opens with a channel and its
                // parameter tag filled in. This needs at least one channel in the collection.
                this.SelectedChannel = this.ChannelDataVMCollection[0];
                wnd.DataContext = this;
                wnd.ShowDialog();
            }
        }

        public bool CanEditScopeChannels
        {
            get
            {
                return true;
            }
        }

        public ICommand ReadScopeDataCommand
        {
            get
            {
                if (readScopeDataCommand == null)
                {
                    readScopeDataCommand = new RelayCommand(() => this.ReadScopeData(), () => this.CanReadScopeData);
                }
                return readScopeDataCommand;
            }
        }

        /// <summary>
        /// The scope reads the file and returns one sample sequence per channel plus the file name.
        /// An empty or null name means no file was read, and then the current data is left
        /// untouched.
        /// </summary>
        public void ReadScopeData()
        {
            string scopeDataFileName;
            IEnumerable<IEnumerable<IChartDataObject>> chartDataCollection = DriveScope.ReadScopeDataFromFile(out scopeDataFileName);

            if (!String.IsNullOrEmpty(scopeDataFileName))
            {
                // All channels are cleared and reset before loading, so channels with no matching
                // sequence in the file end up empty.
                foreach (ChannelDataVM channelDataVM in this.channelDataVMCollection)
                {
                    channelDataVM.DataSeries.Clear();
                    channelDataVM.Reset();
                }

                int i = 0;

                // Sequences are matched to channels by position. With three sequences and two
                // channels, the third sequence is skipped, although i still counts it.
                foreach (IEnumerable<IChartDataObject> chartDataCollectionChannel in chartDataCollection)
                {
                    if (this.ChannelDataVMCollection.Count > i)
                    {
                        // The series is stored as IDataSeries, so it is cast back to
                        // XyDataSeries<TimeSpan, double> to call Append with timestamp and value.
                        foreach (IChartDataObject chartDataObject in chartDataCollectionChannel)
                        {
                            (ChannelDataVMCollection[i].DataSeries as XyDataSeries<TimeSpan, double>).Append(chartDataObject.TimeStamp, chartDataObject.Value.Value);
                        }
                    }
                    i++;
                }

                OnPropertyChanged("ChannelDataVMCollection");
                // After loading, each axis is fitted to its data or to its channel's own limits,
                // depending on AutoZoom.
                ZoomExtents(true);
            }
        }

        private bool CanReadScopeData
        {
            get
            {
                return !this.ScopeCapturing;

            }
        }

        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (saveScopeDataCommand == null)
                {
                    saveScopeDataCommand = new RelayCommand(() => this.SaveScopeData(), () => this.CanSaveScopeData);
                }
                return saveScopeDataCommand;
            }
        }

        public void SaveScopeData()
        {
            // Values are collected per channel in collection order, which is the same positional
            // order ReadScopeData uses when it loads a file.
            List<System.Collections.IList> xValuesCollection = new List<System.Collections.IList>();
            List<System.Collections.IList> yValuesCollection = new List<System.Collections.IList>();

            foreach (ChannelDataVM channel in this.ChannelDataVMCollection)
            {
                xValuesCollection.Add(channel.DataSeries.XValues);
                yValuesCollection.Add(channel.DataSeries.YValues);
            }

            DriveScope.SaveScopeDataToFile(xValuesCollection, yValuesCollection);
        }

        private bool CanSaveScopeData
        {
            get
            {
                return true;
            }
        }

        public ICommand ReadChannelSetupCommand
        {
            get
            {
                if (readChannelSetupCommand == null)
                {
                    readChannelSetupCommand = new RelayCommand(() => this.ReadChannelSetup(), () => this.CanReadChannelSetup);
                }
                return readChannelSetupCommand;
            }
        }

        public void ReadChannelSetup()
        {
            // The setup list dialog gets its own view model over the scope's saved-setup manager
            // rather than this instance.
            SavedChannelSetupVM savedChannelSetupVM = new SavedChannelSetupVM(DriveScope.SaveScopeDataManager);

            SavedChannelSetupCW wnd = new SavedChannelSetupCW();
            wnd.DataContext = savedChannelSetupVM;
            bool? result = wnd.ShowDialog();

            if (result.HasValue && result.Value)
            {
                // The scope loads the setup only when the dialog returns true; a cancelled or
                // closed dialog yields false or null.
                DriveScope.ReadChannelSetupFromFile();
            }

            // Raised whether or not a setup was loaded.
            OnPropertyChanged("ChannelDataVMCollection");
        }

        private bool CanReadChannelSetup
        {
            get
            {
                return !this.ScopeCapturing;
            }
        }

        public ICommand SaveChannelSetupCommand
        {
            get
            {
                if (saveChannelSetupCommand == null)
                {
                    saveChannelSetupCommand = new RelayCommand(() => this.SaveChannelSetup(), () => this.CanSaveChannelSetup);
                }
                return saveChannelSetupCommand;
            }
        }

        public void SaveChannelSetup()
        {
            // Suggests a default name from the channel count and drive name. With 4 channels on a
            // drive named Drive1 it is "4 Ch. Drive1".
            SavedChannelSetupNameCW wnd = new SavedChannelSetupNameCW(this.ChannelCount.ToString() + " Ch. " + this.DriveName);
            bool? result = wnd.ShowDialog();

            if (result.HasValue && result.Value)
            {
                // Saving happens only when the name dialog returns true, using the name entered
                // there.
                DriveScope.SaveChannelSetupToFile(wnd.ChannelSetupName);
            }
        }

        private bool CanSaveChannelSetup
        {
            get
            {
                return !this.ScopeCapturing;
            }
        }

        public ICommand SetScopeChannelParameterTagCommand
        {
            get
            {
                if (setScopeChannelParameterTagCommand == null)
                {
                    setScopeChannelParameterTagCommand = new RelayCommand(() => this.SetParameterTag(), () => this.CanSetParameterTag);
                }
                return setScopeChannelParameterTagCommand;
            }
        }

        /// <summary>
        /// Does nothing unless the selected channel's number parses as UInt32 and NewParameterTag
        /// parses as Int64. For example, a tag of "12a" is ignored.
        /// </summary>
        public void SetParameterTag()
        {
            UInt32 parsedChannelNo;
            Int64 parsedParameterTag;

            if (UInt32.TryParse(this.SelectedChannel.ChannelNo, out parsedChannelNo) && Int64.TryParse(NewParameterTag, out parsedParameterTag))
            {
                DriveScope.SetChannel(parsedChannelNo, parsedParameterTag, null);
            }
        }

        public bool CanSetParameterTag
        {
            get
            {
                return this.SelectedChannel != null;
            }
        }

        public ICommand RefreshDriveWebAccessCommand
        {
            get
            {
                if (refreshDriveWebAccessCommand == null)
                {
                    refreshDriveWebAccessCommand = new RelayCommand(() => this.RefreshDriveWebAccess(), () => this.CanRefreshDriveWebAccess);
                }
                return refreshDriveWebAccessCommand;
            }
        }

        public void RefreshDriveWebAccess()
        {
            // No state is read here. The command only makes bindings read WebServerEnabled again
            // from the scope.
            OnPropertyChanged("WebServerEnabled");
        }

        public bool CanRefreshDriveWebAccess
        {
            get
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Channels with AutoZoom get their visible Y range set to the axis data range. Other
        /// channels keep the limits stored in their own Min and Max.
        /// </summary>
        private void ZoomExtents(bool toggleChannelAutoZoom = true)
        {
            foreach (ChannelDataVM channel in ChannelDataVMCollection)
            {
                IRange range = channel.YAxis.DataRange;

                if (channel.AutoZoom)
                {
                    channel.YAxis.VisibleRange = range;
                }
                else
                {
                    // NOTICE! Setting the range here DOES NOT disable autozoom, this is done manually if the min respectively max is below respectively above the data range
                    channel.YAxis.VisibleRange.Max = channel.Max;
                    channel.YAxis.VisibleRange.Min = channel.Min;
                }
            }
        }

        private void InvalidateCommands()
        {
            // Runs InvalidateRequerySuggested synchronously through the application dispatcher.
            // Every command's CanExecute, most of which read ScopeCapturing, is then re-evaluated
            // by WPF.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                CommandManager.InvalidateRequerySuggested();
                return null;
            }), null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region COMMON

        public UInt32 ChannelCount
        {
            get
            {
                return DriveScope.ChannelCount;
            }
            // Writes through to the scope and announces the collection and sample rate, because
            // the scope derives both from the channel count.
            set
            {
                DriveScope.ChannelCount = value;
                OnPropertyChanged("ChannelCount");
                OnPropertyChanged("ChannelDataVMCollection");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get
            {
                return this.channelDataVMCollection;
            }
        }

        public List<UInt32> ChannelNumbers
        {
            get
            {
                // A new fixed list of channel numbers 1 to 7 is returned on each read.
                return new List<uint> { 1, 2, 3, 4, 5, 6, 7 };
            }
        }

        public string DriveName
        {
            get
            {
                return this.DriveScope.ParentDriveName;
            }
        }

        /// <summary>
        /// Has no null guard in several members below. Those members dereference DriveScope
        /// directly, while most getters return a default when it is null.
        /// </summary>
        public ProjectArchiveSvc.IDriveScope4 DriveScope { get; set; }

        public XmlNodeList DriveMenus
        {
            get
            {
                // The menu document is fetched from the scope on first read and then reused for
                // every later search.
                if (driveMenuXmlDocument == null)
                {
                    driveMenuXmlDocument = DriveScope.DriveMenus;
                }

                // search string
                if (!String.IsNullOrEmpty(this.ParameterSearchString))
                {
                    // The search text is lowered here, and the XPath translate lowers the name
                    // attribute. The name match therefore ignores case for A to Z and for Æ, Ø and
                    // Å. The pno attribute is compared against the lowered text as it stands.
                    string searchLiteral = ToXPathLiteral(this.ParameterSearchString.ToLower());

                    // use XPath instead of LINQ
                    return driveMenuXmlDocument.SelectNodes("//parameter[contains(translate(@name,'ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ','abcdefghijklmnopqrstuvwxyzæøå')," + searchLiteral + ") or contains(@pno," + searchLiteral + ")]");
                }
                else
                {
                    // Without a search, this returns the child nodes of the document's second
                    // top-level node. The document therefore needs at least two top-level nodes,
                    // for example a declaration followed by the root.
                    return driveMenuXmlDocument.ChildNodes[1].ChildNodes;
                }
            }
        }

        /// <summary>
        /// Builds an XPath string literal for any text. Text without an apostrophe goes in single
        /// quotes, and text with one but no double quote goes in double quotes. Text with both
        /// becomes a concat call: a'b"c turns into concat('a',"'",'b"c').
        /// </summary>
        static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        public bool IsRubberBandZoom
        {
            set
            {
                // Both zoom properties are announced, so a view binding IsMouseWheelZoom also
                // refreshes, although no getter for it appears in this class.
                this.isRubberBandZoom = value;
                OnPropertyChanged("IsRubberBandZoom");
                OnPropertyChanged("IsMouseWheelZoom");
            }

            get
            {
                return this.isRubberBandZoom;
            }
        }

        public string NewParameterTag
        {
            get
            {
                return this.newParameterTag;
            }
            set
            {
                newParameterTag = value;
                OnPropertyChanged("NewParameterTag");
            }
        }

        /// <summary>
        /// Used to search for drive parameters
        /// </summary>
        public string ParameterSearchString
        {
            get
            {
                return this.parameterSearchString;
            }
            set
            {
                // Each set restarts the one-second timer. If three characters are typed within a
                // second, only one search runs, a second after the last key.
                this.parameterSearchString = value;
                this.parameterSearchDelay.Stop();
                this.parameterSearchDelay.Start();
                OnPropertyChanged("ParameterSearchString");
            }
        }

        void ParameterSearchDelay_Tick(object sender, EventArgs e)
        {
            // The timer is stopped so the search runs once per pause. Raising DriveMenus makes
            // bound lists read the property, which runs the XPath query.
            parameterSearchDelay.Stop();
            OnPropertyChanged("DriveMenus");
        }

        public List<UInt32> SamplingNumberList
        {
            get
            {
                if (samplingNumberList == null)
                {
                    // Built on first read and cached; it holds the values 1 through 30.
                    samplingNumberList = new List<uint>();
                    for (uint i = 1; i < 31; i++)
                    {
                        samplingNumberList.Add(i);
                    }
                }

                return samplingNumberList;
            }
        }

        public UInt32 SampleNumber
        {
            get
            {
                // Returns 1 when there is no scope. The setter assumes a scope is present.
                if (this.DriveScope == null)
                {
                    return 1;
                }
                else
                {
                    return this.DriveScope.SampleNumber;
                }
            }
            set
            {
                // Both the raw value and the sample rate text are announced, because the scope
                // derives the rate from this setting.
                DriveScope.SampleNumber = value;
                OnPropertyChanged("SampleNumber");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }
        public UInt32 SamplingNumber
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return 1;
                }
                else
                {
                    return this.DriveScope.SamplingNumber;
                }
            }
            set
            {
                DriveScope.SamplingNumber = value;
                OnPropertyChanged("SamplingNumber");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }
        public String SampleRateInMilliSeconds
        {
            get
            {
                if (this.DriveScope == null)
                {
                    // "?" is shown when no scope is attached; otherwise the scope supplies the
                    // formatted rate.
                    return "?";
                }
                else
                {
                    return this.DriveScope.SampleRateInMilliSeconds;
                }
            }
        }

        /// <summary>
        /// Sets every channel's visibility to the same value, either all shown or all hidden.
        /// </summary>
        internal void ShowAllChannels(bool show)
        {
            foreach (ChannelDataVM channelDataVM in this.ChannelDataVMCollection)
            {
                channelDataVM.IsVisible = show;
            }
        }

        public bool ScopeCapturing
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return false;
                }
                else
                {
                    // Read live from the scope on every call; this view model keeps no copy of the
                    // capture state.
                    return this.DriveScope.ScopeCapturing;
                }
            }
        }

        public bool ScopeNotCapturing
        {
            get
            {
                return !this.ScopeCapturing;
            }
        }

        public ChannelDataVM SelectedChannel
        {
            set
            {
                this.selectedChannel = value;
                // Choosing a channel loads its current parameter tag into NewParameterTag, so the
                // edit box starts with that tag. Clearing the selection sets it to "0".
                this.NewParameterTag = this.selectedChannel != null ? this.selectedChannel.ParameterTag.ToString() : "0";
                OnPropertyChanged("SelectedChannel");
                OnPropertyChanged("ShowDriveParameterSearch");
            }
            get
            {
                return this.selectedChannel;
            }
        }

        public string SelectedParameterTag
        {
            get
            {
                return this.selectedParameterTag;
            }
            set
            {
                this.selectedParameterTag = value;
                // Picking a parameter from the menu also copies its tag into NewParameterTag,
                // which is the value SetParameterTag sends.
                this.NewParameterTag = value;
                OnPropertyChanged("SelectedParameterTag");
            }
        }

        public bool ShowDriveParameterSearch
        {
            get
            {
                return this.SelectedChannel != null;
            }
        }

        public bool ShowTriggerSettings
        {
            get
            {
                return this.TriggerMode == TriggerModeEnum.ManualTrig;
            }
        }

        public bool ShowTimeTickSettings
        {
            get
            {
                TriggerModeEnum triggerMode = this.TriggerMode;
                // AutoTrig shows the time tick settings but not the offset; ShowOffset leaves it
                // out.
                return triggerMode == TriggerModeEnum.ManualTrig || triggerMode == TriggerModeEnum.Stop || triggerMode == TriggerModeEnum.ContinuousScroll || triggerMode == TriggerModeEnum.AutoTrig;
            }
        }

        public bool ShowOffset
        {
            get
            {
                TriggerModeEnum triggerMode = this.TriggerMode;
                return triggerMode == TriggerModeEnum.ManualTrig || triggerMode == TriggerModeEnum.Stop || triggerMode == TriggerModeEnum.ContinuousScroll;
            }
        }


        public TimeSpan TimeBaseResolution
        {
            get
            {
                // Also written by DriveScope_DataCaptured at the start of each capture, so the
                // setter's notice refreshes bound views.
                return DriveScope.TimeBaseResolution;
            }
            set
            {
                DriveScope.TimeBaseResolution = value;
                OnPropertyChanged("TimeBaseResolution");
            }
        }

        public TimeSpan TimeBaseStart
        {
            get
            {
                return DriveScope.TimeBaseStart;
            }
            set
            {
                DriveScope.TimeBaseStart = value;
                OnPropertyChanged("TimeBaseStart");
            }
        }

        public TimeTickEnum TimeTick
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return TimeTickEnum.ms_10;
                }
                else
                {
                    return DriveScope.TimeTick;
                }
            }
            set
            {
                // The sample rate text is announced too, because the scope derives it from the
                // time tick.
                DriveScope.TimeTick = value;
                OnPropertyChanged("TimeTick");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return TriggerDirectionEnum.Rising;
                }
                else
                {
                    return DriveScope.TriggerDirection;
                }
            }
            set
            {
                DriveScope.TriggerDirection = value;
                OnPropertyChanged("TriggerDirection");
            }
        }
        /// <summary>
        /// NOTICE! The scope uses float for the trigger level
        /// </summary>
        public float TriggerLevel
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return 0;
                }
                else
                {
                    return DriveScope.TriggerLevel;
                }
            }
            set
            {
                DriveScope.TriggerLevel = value;
                OnPropertyChanged("TriggerLevel");
            }
        }
        public UInt32 TriggerOffset
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return 0;
                }
                else
                {
                    return DriveScope.TriggerOffset;
                }
            }
            set
            {
                DriveScope.TriggerOffset = value;
                OnPropertyChanged("TriggerOffset");
            }
        }
        public TriggerModeEnum TriggerMode
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return TriggerModeEnum.Unknown;
                }
                else
                {
                    return DriveScope.TriggerMode;
                }
            }
            set
            {
                // The value is written to the scope before the notices go out, so every derived
                // flag read in response sees the new mode. The sample rate and time tick are
                // announced as well, since the scope may derive them from the mode.
                DriveScope.TriggerMode = value;
                OnPropertyChanged("SampleRateInMilliSeconds");
                OnPropertyChanged("ShowTriggerSettings");
                OnPropertyChanged("ShowOffset");
                OnPropertyChanged("ShowTimeTickSettings");
                OnPropertyChanged("TimeTick");
                OnPropertyChanged("TriggerMode");
            }
        }
        public UInt32 TriggerSource
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return 1;
                }
                else
                {
                    return DriveScope.TriggerSource;
                }
            }
            set
            {
                DriveScope.TriggerSource = value;
                OnPropertyChanged("TriggerSource");
            }
        }

        public List<uint> TriggerSourceNumbers
        {
            get
            {
                if (this.DriveScope == null)
                {
                    // Returns null rather than an empty list when no scope is attached.
                    return null;
                }
                else
                {
                    return DriveScope.TriggerSourceNumbers;
                }
            }
        }

        public bool UseFastSampleRate
        {
            get
            {
                return DriveScope.UseFastSampleRate;
            }
            set
            {
                // Announces the sample rate as well, since the scope derives it from this flag.
                DriveScope.UseFastSampleRate = value;
                OnPropertyChanged("UseFastSampleRate");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public bool WebServerEnabled
        {
            get
            {
                if (this.DriveScope == null)
                {
                    return false;
                }
                else
                {
                    return this.DriveScope.WebServerEnabled;
                }
            }
        }

        public AxisCollection YAxes
        {
            get
            {
                return this.yAxes;
            }
            // Replacing the whole collection raises YAxes. The channel code adds to and removes
            // from whichever collection is current.
            set
            {
                this.yAxes = value;
                OnPropertyChanged("YAxes");
            }
        }
        
        #endregion

        /// <summary>
        /// Disposes and drops every channel view model, stops a pending parameter search, then
        /// detaches from all four drive scope events so the scope no longer calls into this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            parameterSearchDelay.Stop();

            // dispose of all the UI bound data objects
            foreach (ChannelDataVM channelDataVM in this.ChannelDataVMCollection)
            {
                channelDataVM.Dispose();
            }

            // The collection is emptied after every channel is disposed, so bound views drop the
            // disposed channels.
            this.ChannelDataVMCollection.Clear();

            this.DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
            this.DriveScope.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
            this.DriveScope.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
            this.DriveScope.DataCaptured -= DriveScope_DataCaptured;
        }

        #region IEqualityComparer<DriveScopeVM> Members

        /// <summary>
        /// Two view models count as equal when their drive scopes report the same parent drive IP
        /// address, and then have the same hash code. Neither argument may be null.
        /// </summary>
        public bool Equals(DriveScopeVM x, DriveScopeVM y)
        {
            // Uses the Equals of the IP address value, so the comparison follows that type's own
            // equality.
            return x.DriveScope.ParentDriveIpAddress.Equals(y.DriveScope.ParentDriveIpAddress);
        }

        public int GetHashCode(DriveScopeVM obj)
        {
            // Taken from the same address as Equals, so view models that compare equal also share
            // a hash code.
            return obj.DriveScope.ParentDriveIpAddress.GetHashCode();
        }


        #endregion
    }
}
