/*
 * Lets the user pick drive parameters as chart channels, start and stop capture on one drive
 * chart, and feed the captured samples into per-channel view models. The constructor gets the
 * chart from the archive service factory through InitializeScope and subscribes to its start, stop
 * and data events. The start and stop handlers only raise change notifications and ask WPF to
 * re-query command states, since ScopeCapturing is read live from the chart. SelectParameter
 * appends to three parallel lists: the chart's ParameterTags, ChannelDataVMCollection and YAxes.
 * DataCaptured relies on the chart's data lists arriving in that same channel order, and Dispose
 * unhooks the handlers and disposes the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Seldelio.Common.Command;
using System.ComponentModel;
using ProjectArchiveSvc;
using System.Windows.Input;
using AC30Scope.Views;
using HttpProjectArchiveSvc;
using SciChart.Charting.Visuals.Axes;

namespace AC30Scope.ViewModel
{
    class DriveChartVM:INotifyPropertyChanged,IDisposable
    {
        string errorMessage;
        /// <summary>
        /// Channel view models in channel order: position i matches the chart's data list i,
        /// parameter tag i and colour i.
        /// </summary>
        readonly ObservableCollection<ChannelDataVM> channelDataVMCollection = new ObservableCollection<ChannelDataVM>();
        /// <summary>
        /// Created once and exposed read-only, so the view binds to the same axis instance for the
        /// life of the view model.
        /// </summary>
        readonly TimeSpanAxis xAxis = new TimeSpanAxis();
        readonly AxisCollection yAxes = new AxisCollection();
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get
            {
                return channelDataVMCollection;
            }
        }

        public TimeSpanAxis XAxis
        {
            get
            {
                return xAxis;
            }
        }

        /// <summary>
        /// The Y axis of each channel, added with it by SelectParameter.
        /// </summary>
        public AxisCollection YAxes
        {
            get
            {
                return yAxes;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        #region ICommand
        /// <summary>
        /// Each command is created on first read of its property and then reused.
        /// </summary>
        RelayCommand startCaptureCommand;
        RelayCommand stopCaptureCommand;
        RelayCommand selectParameterCommand;
        #endregion
        /// <summary>
        /// The provider is read on every use, in both InitializeScope and SelectParameter, so
        /// whatever factory it returns at that moment is the one used.
        /// </summary>
        IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        /// <summary>
        /// The current chart; it is replaced only by InitializeScope, which is called from the
        /// constructor.
        /// </summary>
        IDriveChart driveChart;
        public DriveChartVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            this.InitializeScope();
        }

        /// <summary>
        /// When a chart already exists, its handlers are removed before it is disposed, so the old
        /// chart can no longer call back into this view model, and its channel list is cleared.
        /// </summary>
        void InitializeScope()
        {
            if (driveChart != null)
            {
                driveChart.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
                driveChart.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
                driveChart.DataCaptured -= this.DriveScope_DataCaptured;
                driveChart.Dispose();
                this.ChannelDataVMCollection.Clear();
            }
            // Takes the factory's chart and hooks the handlers to it.
            driveChart = this.projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveChart();
            driveChart.ScopeCaptureStarted += DriveScope_ScopeCaptureStarted;
            driveChart.ScopeCaptureStopped += DriveScope_ScopeCaptureStopped;
            driveChart.DataCaptured += this.DriveScope_DataCaptured;
            this.OnPropertyChanged("WebServerEnabled");
        }

        /// <summary>
        /// Its count caps the number of channels through CanSelectParameter, and both
        /// SelectParameter and DataCaptured index into it by channel position.
        /// </summary>
        static readonly List<System.Windows.Media.Color> colorList = new List<System.Windows.Media.Color>() 
            { System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Blue, System.Windows.Media.Colors.Green, System.Windows.Media.Colors.Purple };

        /// <summary>
        /// Each channel gets its new samples, and its colour by position from a fixed list: red,
        /// blue, green, then purple. This expects at most four chart entries and at least as many
        /// items in ChannelDataVMCollection as in ChartDataCollection.
        /// </summary>
        private void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            // Outer index is the channel position; each inner list holds that channel's samples
            // for this capture event.
            List<List<IChartDataObject>> chartDataCollection = driveChart.ChartDataCollection;
            for (int i = 0; i < chartDataCollection.Count; i++)
            {
                // The colour is reapplied on every capture event, from the same position-based
                // list used when the channel was added.
                ChannelDataVMCollection[i].Color = colorList[i];
                foreach (IChartDataObject chartDataObject in chartDataCollection[i])
                {
                    ChannelDataVMCollection[i].AddSeriesData(chartDataObject, false, false);
                }
            }
        }

        /// <summary>
        /// ScopeCapturing reads the chart directly, so raising both names is enough to refresh
        /// bindings, and InvalidateRequerySuggested makes WPF re-run CanExecute so the start and
        /// stop commands enable or disable.
        /// </summary>
        private void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ScopeCapturing");
            this.OnPropertyChanged("ScopeNotCapturing");
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Same steps as the stop handler, for the opposite state change.
        /// </summary>
        private void DriveScope_ScopeCaptureStarted(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ScopeCapturing");
            this.OnPropertyChanged("ScopeNotCapturing");
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }



        public ICommand StartCaptureCommand
        {
            get
            {
                if (startCaptureCommand == null)
                {
                    // WPF calls the second lambda on each re-query, so enablement follows
                    // CanStartScope live.
                    startCaptureCommand = new RelayCommand(() => this.StartScope(), () => this.CanStartScope);
                }
                return startCaptureCommand;
            }
        }

        /// <summary>
        /// The selected drive is copied to the chart just before starting, so a drive chosen after
        /// the last capture is used for the next one.
        /// </summary>
        public void StartScope()
        {
            this.driveChart.Drive = this.SelectedDrive;
            this.driveChart.StartCapture();
        }

        public bool CanStartScope
        {
            get
            {
                // False while capturing, or before any chart exists.
                return !this.ScopeCapturing && driveChart != null;
            }
        }

        public ICommand StopCaptureCommand
        {
            get
            {
                if (stopCaptureCommand == null)
                {
                    stopCaptureCommand = new RelayCommand(() => this.StopCapture(), () => this.CanStopCapture);
                }
                return stopCaptureCommand;
            }
        }

        public void StopCapture()
        {
            driveChart.StopCapture();
        }

        public bool CanStopCapture
        {
            get
            {
                // Stopping is only offered while the chart reports a capture in progress.
                return this.ScopeCapturing;
            }
        }

        public bool ScopeCapturing
        {
            get
            {
                // With no chart, capture is reported as off.
                if (driveChart == null)
                    return false;
                else
                    return driveChart.ScopeCapturing;
            }
        }

        public bool ScopeNotCapturing
        {
            get
            {
                return !this.ScopeCapturing;
            }
        }

        

        public ICommand SelectParameterCommand
        {
            get
            {
                if (selectParameterCommand == null)
                {
                    selectParameterCommand = new RelayCommand(() => this.SelectParameter(), () => this.CanSelectParameter);
                }
                return selectParameterCommand;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the commands see a new value only when
        /// WPF re-queries them.
        /// </summary>
        public ISimpleDriveInfo1 SelectedDrive { get; set; }

        /// <summary>
        /// Needs SelectedDrive to be set, since its IpAddress is used to fetch every parameter
        /// name. ShowDialog blocks until the browser closes, so SelectedParameter is read as the
        /// final choice. The chosen parameter becomes the chart's next channel: its tag and its
        /// channel view model go in at the same position, so DataCaptured pairs them.
        /// </summary>
        public void SelectParameter()
        {
            
            // The names are turned into a list of objects because ParameterBrowserVM takes a
            // List<Object>.
            List<Object> parameterList = this.projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveParameterService().GetAllParameterNames(this.SelectedDrive.IpAddress).Cast<Object>().ToList();
            
            ParameterBrowserVM parameterBrowserVM = new ParameterBrowserVM(parameterList);
            ParameterBrowserCW parameterBrowser = new ParameterBrowserCW();
            parameterBrowser.DataContext = parameterBrowserVM;
            parameterBrowser.ShowDialog();
            if (parameterBrowserVM.SelectedParameter != null)
            {
                // The cast expects the browser's items to be KeyValuePair<long, string>: the key
                // is the parameter tag and the value its name.
                KeyValuePair<long, string> parameter = (KeyValuePair<long, string>)parameterBrowserVM.SelectedParameter;
                // Index and colour both come from the count before the add; for example, with two
                // channels already present the new one gets index 2 and Green. The long key is
                // narrowed to uint for ParameterTag.
                ScopeChannel scopeChannel = new ScopeChannel() { Index = (uint)ChannelDataVMCollection.Count, ParameterTag = (uint)parameter.Key, Name = parameter.Value, ParentDriveName = this.SelectedDrive.DriveName, Color = colorList[ChannelDataVMCollection.Count] };
                ChannelDataVM channelDataVM = new ChannelDataVM(0, scopeChannel);
                // The static helper gets the channel and its view model before either is added to
                // a list.
                DriveScopeVM.SetChannelDataSeries(scopeChannel, channelDataVM);
                // Tag, view model and axis are appended one after another, so all three lists grow
                // to the same length at the same position.
                this.driveChart.ParameterTags.Add(parameter.Key);
                this.ChannelDataVMCollection.Add(channelDataVM);
                this.YAxes.Add(channelDataVM.YAxis);
            }
        }

        /// <summary>
        /// Needs a selected drive to list its parameters. The colour list, and so the chart, holds
        /// four channels.
        /// </summary>
        bool CanSelectParameter
        {
            get
            {
                // For example, with four channels the count 4 is not below 4, so the command is
                // disabled.
                return SelectedDrive != null && ChannelDataVMCollection.Count < colorList.Count;
            }
        }
        RelayCommand zoomFullCommand;
        public ICommand ZoomFullCommand
        {
            get
            {
                if (zoomFullCommand == null)
                {
                    zoomFullCommand = new RelayCommand(() => this.ZoomFull(), () => this.CanZoomFull);
                }
                return zoomFullCommand;
            }
        }

        System.Windows.Size zoomLevel;
        public System.Windows.Size ZoomLevel
        {
            get
            {
                return zoomLevel;

            }
            set
            {
                zoomLevel = value;
                OnPropertyChanged("ZoomLevel");
            }
        }

        /// <summary>
        /// A size of 1 by 1 stands for the full, unzoomed view. The chart window zooms to the
        /// extents of the data whenever ZoomLevel is set.
        /// </summary>
        public void ZoomFull()
        {
            ZoomLevel = new System.Windows.Size(1, 1);
        }

        public bool CanZoomFull
        {
            get
            {
                // Zooming to full is always offered.
                return true;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            // The null check avoids a NullReferenceException when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Unhooks the same three handlers as InitializeScope before disposing the chart.
        /// </summary>
        public void Dispose()
        {
            if (this.driveChart != null)
            {
                driveChart.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
                driveChart.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
                driveChart.DataCaptured -= this.DriveScope_DataCaptured;
                driveChart.Dispose();
            }
        }
        #endregion
    }
}
