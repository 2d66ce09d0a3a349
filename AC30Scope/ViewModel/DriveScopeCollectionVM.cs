/*
 * Runs a multi-drive oscilloscope chart: it owns one IMultiDriveScope, a DriveScopeVM per added
 * drive, a shared TimeSpan X axis and the combined Y axes, and exposes WPF commands for capture,
 * zoom, adding and removing scopes, printing and export. Captured batches arrive through the
 * DataCaptured event and are routed by scope ID into a flat cached list of every scope's
 * ChannelDataVM; the X axis is then re-anchored on the newest sample of the selected scope. The
 * flat cache is cleared when scopes or their channels change, or when a capture starts that is not
 * a resume. It is rebuilt lazily on the next read, in DriveScopeViewModels order and then each
 * scope's channel order. Pause and stop both halt the capture, but only pause keeps the data, and
 * resuming adds null points so the traces show a break. Dispose detaches the handlers that the
 * constructor and AddScope attach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AC30Scope.Views;
using Seldelio.Common.Command;
using ProjectArchiveSvc;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace AC30Scope.ViewModel
{
    internal class DriveScopeCollectionVM : INotifyPropertyChanged, IDriveScopeVM, IDisposable
    {
        private RelayCommand startCaptureCommand;
        private RelayCommand stopCaptureCommand;
        private RelayCommand pauseCaptureCommand;
        private RelayCommand showAddScopeCommand;
        private RelayCommand<DriveScopeVM> removeScopeCommand;
        private RelayCommand closeAllCommand;
        private RelayCommand readScopeDataCommand;
        private RelayCommand saveScopeDataCommand;
        private RelayCommand<string> zoomExtentsCommand;
        private RelayCommand<string> zoomExtentsAllCommand;
        private RelayCommand<object> printChartCommand;
        private RelayCommand<object> exportChartToBitmapCommand;
        private RelayCommand exportChartToExcelCommand;
        private RelayCommand createSpecialScopeVariablesFileCommand;
        /// <summary>
        /// Flat cache of the channels of all scopes, filled by the ChannelDataVMCollection getter.
        /// DataCaptured, InsertNullAfterPause and SaveScopeData address channels by their position
        /// in this list, so its order must match the order of the scopes and of their channel
        /// lists.
        /// </summary>
        private readonly ThreadSafeObservableCollection<ChannelDataVM> channelDataVMCollection = new ThreadSafeObservableCollection<ChannelDataVM>();

        #region fields
        private readonly ThreadSafeObservableCollection<DriveScopeVM> driveScopeViewModels = new ThreadSafeObservableCollection<DriveScopeVM>();
        private IDriveBrowser driveBrowser;
        /// <summary>
        /// One time axis shared by every scope; all traces are plotted against capture time as a
        /// TimeSpan.
        /// </summary>
        private TimeSpanAxis xAxis = new TimeSpanAxis();
        /// <summary>
        /// Combined Y axes of all scopes; AddScope and RemoveScope add or remove one scope's whole
        /// axis collection.
        /// </summary>
        private ThreadSafeAxisCollection yAxes = new ThreadSafeAxisCollection();
        private readonly IViewportManager _viewportManager = new CustomViewPortManager();
        private IMultiDriveScope multiDriveScope;
        private IWpfPrintAndExportService printService;
        private IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        private DriveScanVM driveScanVM;
        private bool isPaused;
        private bool showTimeWindow = true;
        private bool isRubberBandZoom;
        /// <summary>
        /// Width in seconds of the scrolling window used while ShowTimeWindow is on; it starts at
        /// 30 and follows user zooms of the X axis.
        /// </summary>
        private double timeWindowSecs = 30;
        private bool showCrossHairs;
        private string chartTitle = "AC30 Scope";
        private bool xAxisDragEnabled;
        private bool yAxisDragEnabled;
        private DriveScopeVM selectedDriveScopeVM;
        private bool showAllChannels;
        /// <summary>
        /// True until the first batch after a fresh start has been handled; while it is true, no
        /// gap check against earlier data is made.
        /// </summary>
        private bool startOfCapture = true;
        #endregion

        #region events
        /// <summary>
        /// Raised by SendCloseRequestIfNoScopes when the multi-drive scope has no scopes left.
        /// </summary>
        public event RoutedEventHandler RequestClose;
        /// <summary>
        /// Raised once for each scope that AddScope creates successfully.
        /// </summary>
        public event RoutedEventHandler OnScopeAdded;
        #endregion

        #region properties
        public string ChartTitle
        {
            get { return chartTitle; }
            set
            {
                chartTitle = value;
                OnPropertyChanged("ChartTitle");
            }
        }

        /// <summary>
        /// Exposes the thread-safe collection through its ObservableCollection base type for
        /// binding.
        /// </summary>
        public ObservableCollection<DriveScopeVM> DriveScopeViewModels
        {
            get { return driveScopeViewModels; }
        }

        /// <summary>
        /// Derived from IsRubberBandZoom and has no field, so the IsRubberBandZoom setter raises
        /// the change for both names.
        /// </summary>
        public bool IsMouseWheelZoom
        {
            get { return !IsRubberBandZoom; }
        }

        /// <summary>
        /// True once two or more drives are in the multi-drive scope; AddScope and RemoveScope
        /// raise its change.
        /// </summary>
        public bool IsMultiScope
        {
            get { return multiDriveScope.Scopes.Count > 1;}
        } 

        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                isPaused = value;
                OnPropertyChanged("IsPaused");
            }
        }

        public bool IsRubberBandZoom
        {
            get { return isRubberBandZoom; }
            set
            {
                isRubberBandZoom = value;
                OnPropertyChanged("IsRubberBandZoom");
                OnPropertyChanged("IsMouseWheelZoom");
            }
        }
        
        /// <summary>
        /// Reads the lock state from the multi-drive scope each time; its change is raised after
        /// starting and after a capture stops.
        /// </summary>
        public bool PTPEnabled
        {
            get { return multiDriveScope.IsPTPLocked; }
        }

        /// <summary>
        /// Rebuilt only when empty, so after ClearChannelData the next read collects the channels
        /// of every scope again. With two scopes of three channels each, indexes 0 to 2 belong to
        /// the first scope and 3 to 5 to the second.
        /// </summary>
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get
            {
                if (channelDataVMCollection.Count == 0)
                {
                    foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
                    {
                        foreach (ChannelDataVM channelDataVM in driveScopeVM.ChannelDataVMCollection)
                        {
                            channelDataVMCollection.Add(channelDataVM);
                        }
                    }
                }
                return channelDataVMCollection;
            }
        }

        public bool ScopeCapturing
        {
            get { return multiDriveScope.ScopeCapturing; }
        }

        /// <summary>
        /// Inverse of ScopeCapturing, raised together with it so bindings that need the negation
        /// stay current.
        /// </summary>
        public bool ScopeNotCapturing
        {
            get { return !ScopeCapturing; }
        }

        public ISimpleDriveInfo SelectedDrive { get; set; }

        /// <summary>
        /// Selecting a scope shows all its channels; unless ShowAllChannels is on, the channels of
        /// every other scope are hidden.
        /// </summary>
        public DriveScopeVM SelectedDriveScopeVM
        {
            get { return selectedDriveScopeVM; }
            set
            {
                selectedDriveScopeVM = value;
                if (!showAllChannels)
                {
                    ShowHideChannels(false);
                } 
                OnPropertyChanged("SelectedDriveScopeVM");
            }
        }
       
        /// <summary>
        /// On true every scope shows all channels; on false only the selected scope keeps its
        /// channels visible.
        /// </summary>
        public bool ShowAllChannels
        {
            get { return showAllChannels; }
            set
            {
                showAllChannels = value;
                ShowHideChannels(showAllChannels);
                OnPropertyChanged("ShowAllChannels");
            }
        }
        
        /// <summary>
        /// Passes the flag to each scope except the selected one, whose channels are always made
        /// visible whatever the flag.
        /// </summary>
        private void ShowHideChannels(bool show)
        {
            foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
            {
                if (driveScopeVM != SelectedDriveScopeVM)
                {
                    driveScopeVM.ShowAllChannels(show); 
                }
                else
                {
                    foreach (ChannelDataVM channelDataVM in driveScopeVM.ChannelDataVMCollection)
                    {
                        channelDataVM.IsVisible = true;
                    }
                }
            }
        }
        
        public bool ShowCrossHairs
        {
            get { return showCrossHairs; }
            set
            {
                showCrossHairs = value;
                OnPropertyChanged("ShowCrossHairs");
            }
        }

        /// <summary>
        /// Turning the window off zooms everything to its data extents; ZoomExtentsAll sees the
        /// flag already false, so it does not call this setter again. Turning it on re-applies the
        /// window at once.
        /// </summary>
        public bool ShowTimeWindow
        {
            get { return showTimeWindow; }
            set
            {
                showTimeWindow = value;
                if (!showTimeWindow)
                {
                    ZoomExtentsAll("All");
                }
                else
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("ShowTimeWindow");
            }
        }

        /// <summary>
        /// The capture buttons are shown only when at least one drive has been added.
        /// </summary>
        public bool ShowStartStopButtons
        {
            get { return multiDriveScope.Scopes.Count > 0; }
        }

        /// <summary>
        /// A new width is applied at once only while the time window is on; otherwise it is only
        /// stored.
        /// </summary>
        public double TimeWindowSecs
        {
            get { return timeWindowSecs; }
            set
            {
                timeWindowSecs = value;
                if (ShowTimeWindow)
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("TimeWindowSecs");
            }
        }

        public IViewportManager ViewportManager
        {
            get { return _viewportManager; }
        }

        public TimeSpanAxis XAxis
        {
            get { return xAxis; }
        }

        public bool XAxisDragEnabled
        {
            get { return xAxisDragEnabled; }
            set
            {
                xAxisDragEnabled = value;
                OnPropertyChanged("XAxisDragEnabled");
            }
        }

        /// <summary>
        /// Replacing the collection raises YAxes; later AddCollection and RemoveCollection calls
        /// act on the new collection.
        /// </summary>
        public ThreadSafeAxisCollection YAxes
        {
            get { return yAxes; }
            set
            {
                yAxes = value;
                OnPropertyChanged("YAxes");
            }
        }

        public bool YAxisDragEnabled
        {
            get { return yAxisDragEnabled; }
            set
            {
                yAxisDragEnabled = value;
                OnPropertyChanged("YAxisDragEnabled");
            }
        }

        #endregion

        /// <summary>
        /// The multi-drive scope is created from the archive factory, and its capture events are
        /// attached here; Dispose detaches them.
        /// </summary>
        public DriveScopeCollectionVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, IWpfPrintAndExportService printService)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            this.printService = printService;

            multiDriveScope = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateMultiDriveScope();
            multiDriveScope.DataCaptured += MultiDriveScope_DataCaptured;
            multiDriveScope.ScopeCaptureStopped += MultiDriveScope_ScopeCaptureStopped;

            // TimeSpan custom format with quoted literals: 1 h 2 min 3.004 s shows as
            // "01h:02m:03s.004ms".
            XAxis.TextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            XAxis.CursorTextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";

            XAxis.VisibleRangeChanged += XAxis_VisibleRangeChanged;
        }

        /// <summary>
        /// While the time window is on, a user zoom or pan of the X axis becomes the new window
        /// width. The TimeWindowSecs setter then anchors that width on the newest sample again.
        /// </summary>
        void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (ShowTimeWindow)
            {
                TimeWindowSecs = ((TimeSpan)e.NewVisibleRange.Diff).TotalSeconds;
            }
        }

        /// <summary>
        /// The stop can come from the device rather than from a button, so the capture-state
        /// bindings are refreshed here.
        /// </summary>
        void MultiDriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            OnPropertyChanged("PTPEnabled");

            // Zooms to extents only with exactly one scope and a trigger mode other than one-shot;
            // in other cases the current view stays.
            if (multiDriveScope.Scopes.Count == 1)
            {
                IDriveScope1 driveScope = multiDriveScope.Scopes.FirstOrDefault().Value;

                if (driveScope.TriggerMode != TriggerModeEnum.OneShot)
                {
                    ZoomExtents("All");
                }
            }

            // Re-evaluates the CanExecute of every command, because this event is not caused by UI
            // input that would do so.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The combined channel list is rebuilt, as when a scope is added or removed, so it holds
        /// the scope's new channels.
        /// </summary>
        void DriveScopeVM_ScopeChannelsChanged(object sender, EventArgs e)
        {
            ClearChannelData();
            OnPropertyChanged("YAxes");
        }

        /// <summary>
        /// Called for each batch; the sender is the scope that captured it, and senders of any
        /// other type are ignored.
        /// </summary>
        void MultiDriveScope_DataCaptured(object sender, EventArgs e)
        {
            IDriveScope1 driveScope = sender as IDriveScope1;
            if (driveScope != null)
            {
                // Finds the position of the first channel whose Y axis ID starts with this scope's
                // ID. The loop below assumes the scope's channels follow on from there in the
                // order of its ChartDataCollection.
                int index = 0;

                foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
                {
                    if (channelDataVM.YAxisId.StartsWith(driveScope.ScopeId.ToString()))
                    {
                        break;
                    }
                    index++;
                }

                // see if we have a gap in the data - if so we'll insert a null for chart display purposes

                const double gapToleranceForAddingNull = 50.0;

                // Each list in ChartDataCollection is one channel of this batch, matched to
                // consecutive cache entries by the index.
                foreach (List<IChartDataObject> chartDataCollection in driveScope.ChartDataCollection)
                {
                    bool isFirstPointInChannel = true;
                    bool shouldAddNull = false;

                    foreach (IChartDataObject chartDataObject in chartDataCollection)
                    {
                        // Only the first point of each channel in a batch is compared with the
                        // last stored time. For example, last point at 1000 ms and first new point
                        // at 1075 ms gives 75 > 50, so a null is added; 1030 ms gives 30 and no
                        // null; 990 ms lies in the past and adds nothing.
                        if (isFirstPointInChannel && (!startOfCapture))
                        {
                            TimeSpan lastTimestamp = ChannelDataVMCollection[index].LastTimeStampChart;
                            if (lastTimestamp != TimeSpan.MinValue)
                            {
                                // This data is being returned in the past some times
                                if (chartDataObject.TimeStamp.TotalMilliseconds > lastTimestamp.TotalMilliseconds)
                                {
                                    if ((chartDataObject.TimeStamp.TotalMilliseconds - lastTimestamp.TotalMilliseconds) > gapToleranceForAddingNull)
                                    {
                                        shouldAddNull = true;
                                    }
                                }
                            }
                        }

                        ChannelDataVMCollection[index].AddSeriesData(chartDataObject, shouldAddNull, isFirstPointInChannel);
                        // Later points of the same batch are contiguous, so the null flag and the
                        // first-point flag are reset after the first point.
                        shouldAddNull = false;
                        isFirstPointInChannel = false;
                    }
                    // Moves to the next channel of this scope for the next list.
                    index++;
                }

                // Re-anchors the X axis after each batch so a window view scrolls with the newest
                // data.
                SetTimeBaseExtent(ShowTimeWindow);
                startOfCapture = false;
            }
        }

        /// <summary>
        /// Uses the first channel of the selected scope as the time reference; nothing is done when
        /// no scope is selected, it has no channels or its series is still empty.
        /// </summary>
        private void SetTimeBaseExtent(bool useTimeWindows)
        {
            if ((SelectedDriveScopeVM != null) && (SelectedDriveScopeVM.ChannelDataVMCollection.Count > 0))
            {
                var xySeries = SelectedDriveScopeVM.ChannelDataVMCollection[0].DataSeries as IXyDataSeries<TimeSpan, double>;
                if (useTimeWindows)
                {
                    if (!xySeries.HasValues)
                    {
                        return;
                    }
                    
                    TimeSpan maxX = xySeries.XValues.Last();
                    // The window ends at the newest sample. With the last point at 100 s and a 30
                    // s window the range is 70 s to 100 s; with the last point at 10 s it is −20 s
                    // to 10 s.
                    TimeSpan minX = new TimeSpan(maxX.Ticks - TimeSpan.FromSeconds(TimeWindowSecs).Ticks);
                    XAxis.VisibleRange = new TimeSpanRange(minX, maxX);
                }
                else
                {
                    if (!xySeries.HasValues)
                    {
                        return;
                    }
                    
                    TimeSpan maxX = xySeries.XValues.Last();
                    TimeSpan minX = xySeries.XValues.First();
                    // The width is cut down to whole seconds: data from 0 s to 12.7 s sets
                    // TimeWindowSecs to 12, while the axis still shows 0 s to 12.7 s. ZoomExtents
                    // turns ShowTimeWindow off first, so this setter does not apply a window.
                    TimeWindowSecs = (uint)((maxX.Ticks - minX.Ticks) / TimeSpan.TicksPerSecond);
                    XAxis.VisibleRange = new TimeSpanRange(minX, maxX);
                }
            }
        }

        #region commands

        /// <summary>
        /// Each command is created on first read and reused; its CanExecute follows the capture
        /// state, refreshed through CommandManager.InvalidateRequerySuggested.
        /// </summary>
        public ICommand StartCaptureCommand
        {
            get
            {
                if (startCaptureCommand == null)
                {
                    startCaptureCommand = new RelayCommand(() => StartScope(), () => CanStartScope);
                }
                return startCaptureCommand;
            }
        }

        /// <summary>
        /// When paused, the data is kept and null points mark the break. Otherwise all data is
        /// cleared before the capture starts, so the first batch lands in a freshly rebuilt cache
        /// and gets no gap check.
        /// </summary>
        public void StartScope()
        {
            if (IsPaused)
            {
                InsertNullAfterPause();

            }
            else
            {
                startOfCapture = true;
                ClearChannelData();
            }
            
            multiDriveScope.StartCapture();
            IsPaused = false;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            OnPropertyChanged("PTPEnabled");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Discards all captured points of every channel, not only the ones that changed. That is
        /// why adding or removing a scope, or changing a scope's channels, loses the recorded data.
        /// The cache is then rebuilt on the next read of ChannelDataVMCollection.
        /// </summary>
        private void ClearChannelData()
        {
           
            foreach (ChannelDataVM channelDataVM in channelDataVMCollection)
            {
                channelDataVM.DataSeries.Clear();
                channelDataVM.Reset();
                
            }

            channelDataVMCollection.Clear();
            OnPropertyChanged("ChannelDataVMCollection");
        }

        private bool CanStartScope
        {
            get { return !ScopeCapturing; }
        }

        public ICommand PauseCaptureCommand
        {
            get
            {
                if (pauseCaptureCommand == null)
                {
                    pauseCaptureCommand = new RelayCommand(() => PauseCapture(), () => CanPauseCapture);
                }
                return pauseCaptureCommand;
            }
        }

        /// <summary>
        /// Halts the capture like StopCapture, but sets IsPaused so the next StartScope continues
        /// the traces instead of clearing them.
        /// </summary>
        public void PauseCapture()
        {
            multiDriveScope.StopCapture();

            IsPaused = true;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }

        /// <summary>
        /// Walks the scopes in Scopes order with one running channel index across all of them. For
        /// each point still in a channel's current ChartDataCollection, one null point is added to
        /// the matching cached channel.
        /// </summary>
        private void InsertNullAfterPause()
        {
            if (multiDriveScope.Scopes.Count > 0)
            {
                int index = 0;
                foreach (IDriveScope1 driveScope in multiDriveScope.Scopes.Values)
                {
                    foreach (List<IChartDataObject> chartDataCollection in driveScope.ChartDataCollection)
                    {
                        foreach (IChartDataObject chartDataObject in chartDataCollection)
                        {
                            ChannelDataVMCollection[index].AddNullData();
                        }

                        index++;

                    }
                }
            }
        }

        private bool CanPauseCapture
        {
            get { return ScopeCapturing; }
        }

        public ICommand StopCaptureCommand
        {
            get
            {
                if (stopCaptureCommand == null)
                {
                    stopCaptureCommand = new RelayCommand(() => StopCapture(), () => CanStopCapture);
                }
                return stopCaptureCommand;
            }
        }

        /// <summary>
        /// Clears IsPaused, so the next start discards the recorded data.
        /// </summary>
        public void StopCapture()
        {
            multiDriveScope.StopCapture();
            IsPaused = false;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }

        private bool CanStopCapture
        {
            get { return ScopeCapturing; }
        }

        public ICommand ZoomExtentsCommand
        {
            get
            {
                if (zoomExtentsCommand == null)
                {
                    // No CanExecute is given, so zooming stays available during capture.
                    zoomExtentsCommand = new RelayCommand<string>(direction => ZoomExtents(direction));
                }
                return zoomExtentsCommand;
            }
        }

        /// <summary>
        /// Turning ShowTimeWindow off already zooms every channel; after that the X axis is set to
        /// the full range of the selected scope. With "All" the selected scope's channels are also
        /// fitted, auto-zoom ones to their data range and the others to their stored Min and Max.
        /// </summary>
        public void ZoomExtents(string direction)
        {
            ShowTimeWindow = false;
            SetTimeBaseExtent(false);

            if (direction == "All")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));

                foreach (ChannelDataVM channelDataVM in SelectedDriveScopeVM.ChannelDataVMCollection)
                {
                    IRange range = channelDataVM.YAxis.DataRange;
                    if (channelDataVM.AutoZoom)
                    {
                        channelDataVM.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        channelDataVM.YAxis.VisibleRange.Max = channelDataVM.Max;
                        channelDataVM.YAxis.VisibleRange.Min = channelDataVM.Min;
                    }
                }
            }

        }

        public ICommand ZoomExtentsAllCommand
        {
            get
            {
                if (zoomExtentsAllCommand == null)
                {
                    zoomExtentsAllCommand = new RelayCommand<string>(direction => ZoomExtentsAll(direction));
                }
                return zoomExtentsAllCommand;
            }
        }

        /// <summary>
        /// "All" fits X and every channel's Y, "X" fits only the time axis, and "Y" fits only the Y
        /// axes. Any other value only turns the time window off.
        /// </summary>
        public void ZoomExtentsAll(string direction)
        {
            if (ShowTimeWindow) { ShowTimeWindow = false; }

            if (direction == "All")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));

                foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
                {
                    IRange range = channelDataVM.YAxis.GetMaximumRange();
                    if (channelDataVM.AutoZoom)
                    {
                        channelDataVM.YAxis.VisibleRange = range;
                    }
                    else
                    {

                        // A manual channel whose axis has no visible range yet gets the full data
                        // range, because it has no range to write Min and Max into.
                        if (channelDataVM.YAxis.VisibleRange == null)
                        {
                            channelDataVM.YAxis.VisibleRange = range;
                        }
                        else
                        {
                            channelDataVM.YAxis.VisibleRange.Max = channelDataVM.Max;
                            channelDataVM.YAxis.VisibleRange.Min = channelDataVM.Min;
                        }
                    }
                }
            }
            else if (direction == "X")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
            }
            else if (direction == "Y")
            {
                foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
                {
                    IRange range = channelDataVM.YAxis.GetMaximumRange();
                    // A manual channel with no visible range yet takes the full data range, as in
                    // the All branch.
                    if (channelDataVM.AutoZoom || channelDataVM.YAxis.VisibleRange == null)
                    {
                        channelDataVM.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        // Range bounds are not typed as double, hence the conversions. A manual
                        // range is only widened, never narrowed: visible 0 to 10 with data −2 to 8
                        // becomes −2 to 10.
                        if (Convert.ToDouble(range.Max) > Convert.ToDouble(channelDataVM.YAxis.VisibleRange.Max))
                        {
                            channelDataVM.YAxis.VisibleRange.Max = Convert.ToDouble(range.Max);
                        }
                        if (Convert.ToDouble(range.Min) < Convert.ToDouble(channelDataVM.YAxis.VisibleRange.Min))
                        {
                            channelDataVM.YAxis.VisibleRange.Min = Convert.ToDouble(range.Min);
                        }
                    }
                }
            }
        }

        public ICommand ShowAddScopeCommand
        {
            get
            {
                if (showAddScopeCommand == null)
                {
                    showAddScopeCommand = new RelayCommand(() => ShowAddScope(), () => CanShowAddScope);
                }
                return showAddScopeCommand;
            }
        }

        /// <summary>
        /// ShowDialog blocks until the scan window closes, and every drive chosen in the meantime
        /// is added through the handler. Afterwards the handler is detached and the scan view model
        /// disposed. If no scope exists when the dialog closes, closing is requested.
        /// </summary>
        public void ShowAddScope()
        {
            driveScanVM = new DriveScanVM(projectArchiveSvcFactoryProvider);
            driveScanVM.OnAddDriveScope += DriveScanVM_OnAddDriveScope;
            DriveScanCW driveScanCW = new DriveScanCW() { DataContext = driveScanVM };
            driveScanCW.ShowDialog();
            driveScanVM.OnAddDriveScope -= DriveScanVM_OnAddDriveScope;
            driveScanVM.Dispose();
            driveScanVM = null;

            SendCloseRequestIfNoScopes();
        }

        /// <summary>
        /// Adds the drive selected in the scan dialog; it does nothing when the sender is not a
        /// DriveScanVM or no drive is selected.
        /// </summary>
        private void DriveScanVM_OnAddDriveScope(object sender, EventArgs e)
        {
            DriveScanVM driveScanVM = sender as DriveScanVM;
            if (driveScanVM != null)
            {
                if (driveScanVM.SelectedDrive != null)
                {
                    AddScope(driveScanVM.SelectedDrive as ISimpleDriveInfo1);
                }
            }
        }

        private bool CanShowAddScope
        {
            get { return !ScopeCapturing; }
        }

        public ICommand CloseAllCommand
        {
            get
            {
                if (closeAllCommand == null)
                {
                    closeAllCommand = new RelayCommand(() => CloseAll(), () => CanCloseAll);
                }
                return closeAllCommand;
            }
        }

        /// <summary>
        /// Each scope is detached, its axes removed and its view model disposed inside the loop.
        /// The collection is cleared only after the loop, because it cannot change while it is
        /// being enumerated.
        /// </summary>
        public void CloseAll()
        {
            foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
            {
                driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
                YAxes.RemoveCollection(driveScopeVM.YAxes);
                multiDriveScope.RemoveScope(driveScopeVM.DriveScope);
                driveScopeVM.Dispose();

                ClearChannelData();
            }

            DriveScopeViewModels.Clear();
            SendCloseRequestIfNoScopes();
        }

        private bool CanCloseAll
        {
            get { return !ScopeCapturing; }
        }

        public ICommand RemoveScopeCommand
        {
            get
            {
                if (removeScopeCommand == null)
                {
                    removeScopeCommand = new RelayCommand<DriveScopeVM>(driveScopeVM => RemoveScope(driveScopeVM));
                }
                return removeScopeCommand;
            }
        }

        /// <summary>
        /// The event and Y axes are removed before the view model is disposed, so the chart no
        /// longer refers to a disposed scope. A remaining scope is then the selected one, as
        /// AddScope selects the scope that it adds.
        /// </summary>
        public void RemoveScope(DriveScopeVM driveScopeVM)
        {
            driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
            YAxes.RemoveCollection(driveScopeVM.YAxes);
            multiDriveScope.RemoveScope(driveScopeVM.DriveScope);
            DriveScopeViewModels.Remove(driveScopeVM);
            driveScopeVM.Dispose();
            SelectedDriveScopeVM = DriveScopeViewModels.FirstOrDefault();

            ClearChannelData();

            SendCloseRequestIfNoScopes();

            OnPropertyChanged("IsMultiScope");
            OnPropertyChanged("ShowStartStopButtons");
        }

        /// <summary>
        /// Checks the scopes of the multi-drive scope, not the view model list, and only raises the
        /// event when a handler is attached.
        /// </summary>
        private void SendCloseRequestIfNoScopes()
        {
            if (multiDriveScope.Scopes.Count == 0)
            {
                if (RequestClose != null)
                {
                    RequestClose(this, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// The new scope is used only if the returned object has the IDriveScope4 type; otherwise
        /// nothing is added, but the change of IsMultiScope and ShowStartStopButtons is still
        /// raised.
        /// </summary>
        private void AddScope(ISimpleDriveInfo1 drive)
        {
            IDriveScope4 newScope = multiDriveScope.AddScope(drive) as IDriveScope4;

            if (newScope != null)
            {
                DriveScopeVM driveScopeVM = new DriveScopeVM(newScope);
                driveScopeVM.ScopeChannelsChanged += DriveScopeVM_ScopeChannelsChanged;
                DriveScopeViewModels.Add(driveScopeVM);

                // The cache is cleared after the new view model is in the list, so the next read
                // includes the new scope's channels in their place.
                ClearChannelData();

                YAxes.AddCollection(driveScopeVM.YAxes);
                // Selecting the new scope shows its channels and, unless ShowAllChannels is on,
                // hides those of the other scopes.
                SelectedDriveScopeVM = driveScopeVM;


                if (OnScopeAdded != null)
                {
                    OnScopeAdded(this, new RoutedEventArgs());
                }
            }

            OnPropertyChanged("IsMultiScope");
            OnPropertyChanged("ShowStartStopButtons");
        }

        public ICommand PrintChartCommand
        {
            get
            {
                if (printChartCommand == null)
                {
                    printChartCommand = new RelayCommand<object>(chart => PrintChart(chart));
                }
                return printChartCommand;
            }
        }

        /// <summary>
        /// Hands the chart visual passed as the command parameter to the print service.
        /// </summary>
        public void PrintChart(object visual)
        {
            printService.Print(visual);
        }

        public ICommand ExportChartToBitmapCommand
        {
            get
            {
                if (exportChartToBitmapCommand == null)
                {
                    exportChartToBitmapCommand = new RelayCommand<object>(chart => ExportChartToBitmap(chart));
                }
                return exportChartToBitmapCommand;
            }
        }

        public void ExportChartToBitmap(object visual)
        {
            printService.ExportElementToBitmap(visual);
        }

        public ICommand ExportChartToExcelCommand
        {
            get
            {
                if (exportChartToExcelCommand == null)
                {
                    exportChartToExcelCommand = new RelayCommand(() => ExportChartToExcel(), () => CanExportChartToExcel);
                }
                return exportChartToExcelCommand;
            }
        }

        /// <summary>
        /// A copy of the current culture with "." as the decimal separator is set for the export
        /// and restored in finally, so exported numbers use a point whatever the locale. The old
        /// culture is restored even if the export fails.
        /// </summary>
        public void ExportChartToExcel()
        {
            CultureInfo originalCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone(); //store current culture
            CultureInfo newCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            newCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = newCulture;

            Dictionary<string, List<IChartDataObject>> chartData = new Dictionary<string, List<IChartDataObject>>();

            foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
            {
                foreach (ChannelDataVM channelDataVM in driveScopeVM.ChannelDataVMCollection)
                {
                    // Each point is built in two passes: first from the X values with no value,
                    // then the Y value at the same position is filled in. Both sequences are
                    // therefore taken to have the same length.
                    List<IChartDataObject> channelData = new List<IChartDataObject>();

                    foreach (TimeSpan timeSpan in channelDataVM.DataSeries.XValues)
                    {
                        channelData.Add(new TmpChartData(timeSpan, null));
                    }

                    int index = 0;

                    foreach (double value in channelDataVM.DataSeries.YValues)
                    {
                        // Values are exported as float, so a double is rounded to single
                        // precision.
                        channelData[index].Value = (float) value;
                        index++;
                    }

                    // Column names read "Drive:Channel (Units)", or "Drive:Channel" without units.
                    // If a name is already taken, the channel number is appended: a second
                    // "D1:Speed (rpm)" with ChannelNo 3 becomes "D1:Speed (rpm)3".
                    string channelDataName = driveScopeVM.DriveName + ":" + channelDataVM.Name + (!string.IsNullOrEmpty(channelDataVM.Units) ? " (" + channelDataVM.Units + ")" : string.Empty);
                    if (chartData.ContainsKey(channelDataName))
                    {
                        channelDataName = channelDataName + channelDataVM.ChannelNo;
                    }

                    chartData.Add(channelDataName, channelData);
                }
            }

            try
            {
                printService.ExportToExcel(chartData);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
        }

        /// <summary>
        /// Always true, so the export stays available even during capture.
        /// </summary>
        private bool CanExportChartToExcel
        {
            get { return true; }
        }

        public ICommand CreateSpecialScopeVariablesFileCommand
        {
            get
            {
                if (createSpecialScopeVariablesFileCommand == null)
                {
                    createSpecialScopeVariablesFileCommand = new RelayCommand(() => CreateSpecialScopeVariablesFile(), () => CanCreateSpecialScopeVariablesFile);
                }
                return createSpecialScopeVariablesFileCommand;
            }
        }

        /// <summary>
        /// Forwards to the multi-drive scope, which must also implement IMultiDriveScope3.
        /// </summary>
        public void CreateSpecialScopeVariablesFile()
        {
            ((IMultiDriveScope3)multiDriveScope).CreateSpecialScopeVariablesFile();
        }

        private bool CanCreateSpecialScopeVariablesFile
        {
            get { return true; }
        }

        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (saveScopeDataCommand == null)
                {
                    saveScopeDataCommand = new RelayCommand(() => SaveScopeData(), () => CanSaveScopeData);
                }
                return saveScopeDataCommand;
            }
        }

        /// <summary>
        /// Builds two parallel lists with one entry per channel, ordered by scope in Scopes order
        /// and by ChannelNo within each scope, so entry n of both lists belongs to the same
        /// channel.
        /// </summary>
        public void SaveScopeData()
        {
            List<IList> xValues = new List<IList>();
            List<IList> yValues = new List<IList>();

            foreach (IDriveScope1 scope in multiDriveScope.Scopes.Values)
            {
                foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection.Where(c => c.ScopeId == scope.ScopeId).OrderBy(c => c.ChannelNo))
                {
                    xValues.Add(channelDataVM.DataSeries.XValues);
                    yValues.Add(channelDataVM.DataSeries.YValues);
                }
            }

            ((IMultiDriveScope2) multiDriveScope).SaveScopeDataToFile(xValues, yValues);
        }

        /// <summary>
        /// Always true, like the other file commands.
        /// </summary>
        private bool CanSaveScopeData
        {
            get { return true; }
        }

        #endregion

        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread with the given name; the names passed must match the
        /// property names for bindings to update.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Detaches DataCaptured and ScopeCaptureStopped and drops the scope reference, so later
        /// batches and stops no longer reach this view model.
        /// </summary>
        public void Dispose()
        {
            foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
            {
                driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
                driveScopeVM.Dispose();
            }

            if (multiDriveScope != null)
            {
                multiDriveScope.DataCaptured -= MultiDriveScope_DataCaptured;
                multiDriveScope.ScopeCaptureStopped -= MultiDriveScope_ScopeCaptureStopped;
                multiDriveScope = null;
            }

            // Detaches the axis handler that the constructor attached.
            XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
        }
        #endregion

        /// <summary>
        /// Plain point used to hand series data to the Excel export. Seconds is computed once from
        /// the time stamp in the constructor, so 1500 ms gives 1.5; setting TimeStamp later does
        /// not update it.
        /// </summary>
        internal class TmpChartData : IChartDataObject
        {
            public TimeSpan TimeStamp { get; set; }
            public double Seconds { get; set; }
            public float? Value { get; set; }

            public TmpChartData(TimeSpan timeStamp, float? value)
            {
                TimeStamp = timeStamp;
                Seconds = TimeStamp.TotalSeconds;
                Value = value;
            }
        }

    }
}
