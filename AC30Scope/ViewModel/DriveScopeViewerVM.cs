/*
 * Shows scope recordings loaded from file through a multi-drive scope service, with one time-based
 * series and one Y axis per channel, and saves, prints or exports them. ReadScopeData rebuilds the
 * channels from the service's ChannelCollection through InitializeChannels, fills each series by
 * position, then zooms to extents on a later dispatcher tick. The X range follows two linked
 * settings: while ShowTimeWindow is on, setting TimeWindowSecs or turning the window on shows the
 * last TimeWindowSecs of the first channel, and any X range change by the user feeds its width
 * back into TimeWindowSecs. ZoomExtentsAll turns the window off and fits the axes, and printing
 * and exporting go to the injected service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using Seldelio.Common.Command;
using ProjectArchiveSvc;
using SciChart.Charting.Visuals;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using SciChart.Charting.Visuals.Events;
using Seldelio.Common;

namespace AC30Scope.ViewModel
{
    class DriveScopeViewerVM:INotifyPropertyChanged,IDriveScopeVM,IDisposable
    {
        readonly ThreadSafeObservableCollection<ChannelDataVM> channelDataVMCollection = new ThreadSafeObservableCollection<ChannelDataVM>();
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get { return channelDataVMCollection; }
        }

        TimeSpanAxis xAxis = new TimeSpanAxis();
        ThreadSafeAxisCollection yAxes = new ThreadSafeAxisCollection();
        /// <summary>
        /// Used by ZoomExtentsAll to animate the X axis to its data extents.
        /// </summary>
        readonly IViewportManager _viewportManager = new CustomViewPortManager();
        /// <summary>
        /// Window mode starts on with a 30 second width.
        /// </summary>
        bool showTimeWindow = true;
        double timeWindowSecs = 30;
        /// <summary>
        /// Replaced by ReadScopeData whenever a file yields a title.
        /// </summary>
        string chartTitle="AC30 Scope";

        #region ICommand
        RelayCommand closeViewerCommand;
        RelayCommand readScopeDataCommand;
        RelayCommand saveScopeDataCommand;
        RelayCommand<string> zoomExtentsAllCommand;
        RelayCommand<object> printChartCommand;
        RelayCommand<object> exportChartToBitmapCommand;
        RelayCommand exportChartToExcelCommand;
        #endregion
        
        /// <summary>
        /// Set in the constructor and released in Dispose.
        /// </summary>
        IMultiDriveScope multiDriveScope;
        IWpfPrintAndExportService printService;

        /// <summary>
        /// Minimal chart data object used only by ExportChartToExcel to pair each time with a
        /// value. Seconds is computed once in the constructor, so a later change to TimeStamp does
        /// not update it; a stamp of 1.5 s gives Seconds 1.5.
        /// </summary>
        internal class TmpChartData : IChartDataObject
        {
            public System.TimeSpan TimeStamp
            {
                get;
                set;
            }

            public double Seconds
            {
                get;
                set;
            }

            public float? Value
            {
                get;
                set;
            }

            public TmpChartData(System.TimeSpan timeStamp, float? value)
            {
                this.TimeStamp = timeStamp;
                this.Seconds = this.TimeStamp.TotalSeconds;
                this.Value = value;
            }
        }
        
        /// <summary>
        /// The range handler hooked here is removed again in Dispose.
        /// </summary>
        public DriveScopeViewerVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider,IWpfPrintAndExportService printService)
        {
            this.printService = printService;
            this.multiDriveScope = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateMultiDriveScope();
            // The quoted parts are literal text; for example, 1 minute 2.5 seconds shows as
            // 00h:01m:02s.500ms. The same format is used for the cursor label.
            XAxis.TextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            XAxis.CursorTextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            XAxis.VisibleRangeChanged += XAxis_VisibleRangeChanged;
        }

        void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            // Only the width of the new range is kept. Setting TimeWindowSecs calls
            // SetTimeBaseExtent, which re-anchors the range to end at the last sample, so while
            // the window is on, panning snaps back to the end with the new width.
            if (this.ShowTimeWindow) 
                this.TimeWindowSecs = ((System.TimeSpan)e.NewVisibleRange.Diff).TotalSeconds;
        }

        void DriveScopeVM_ScopeChannelsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("YAxes");
        }

        /// <summary>
        /// Only the first channel's X values serve as the time base; nothing happens when there are
        /// no channels or that series has no values.
        /// </summary>
        private void SetTimeBaseExtent(bool useTimeWindows)
        {
            if (this.ChannelDataVMCollection.Count > 0)
            {
                var series = this.ChannelDataVMCollection[0].DataSeries as IXyDataSeries<System.TimeSpan, double>;
                if (useTimeWindows)
                {
                    if (series.HasValues)
                    {
                        var lastTime = series.XValues.Last();
                        // Example: last sample 00:01:40 with a 30 s window gives 00:01:10 to
                        // 00:01:40. A recording shorter than the window starts below zero, e.g.
                        // last 10 s gives -20 s.
                        TimeSpan firstTime = new TimeSpan(lastTime.Ticks - System.TimeSpan.FromSeconds(TimeWindowSecs).Ticks);
                        this.XAxis.VisibleRange = new TimeSpanRange(firstTime, lastTime);
                    }
                }
                else
                {
                    if (series.HasValues)
                    {
                        var lastTime = series.XValues.Last();
                        var firstTime = series.XValues.First();
                        // The uint cast truncates to whole seconds, e.g. a 12.7 s span sets 12.
                        TimeWindowSecs = (uint)((lastTime - firstTime).Ticks / TimeSpan.TicksPerSecond);
                        this.XAxis.VisibleRange = new TimeSpanRange(firstTime, lastTime);
                    }
                }
            }
        }

        public ICommand CloseViewerCommand
        {
            get
            {
                if (closeViewerCommand == null)
                {
                    closeViewerCommand = new RelayCommand(() => this.CloseViewer(),() => this.CanCloseViewer);
                }
                return closeViewerCommand;
            }
        }

        /// <summary>
        /// The view handles RequestClose to close itself; with no subscriber nothing happens.
        /// </summary>
        public void CloseViewer()
        {
            if (RequestClose != null)
                RequestClose(this, new RoutedEventArgs());
        }

        public event System.Windows.RoutedEventHandler RequestClose;
        
        bool CanCloseViewer
        {
            get
            {
                return true;
            }
        }

        public ICommand ZoomExtentsAllCommand
        {
            get
            {
                if (zoomExtentsAllCommand == null)
                {
                    zoomExtentsAllCommand = new RelayCommand<String>((string direction) => this.ZoomExtentsAll(direction));
                }
                return zoomExtentsAllCommand;
            }
        }

        /// <summary>
        /// Turning the window off in the first step already runs a full "All" zoom through the
        /// ShowTimeWindow setter, so an "X" or "Y" call made while the window is on zooms
        /// everything first and then applies its own direction. Any other direction string does
        /// nothing more.
        /// </summary>
        public void ZoomExtentsAll(string direction)
        {
            if (ShowTimeWindow)
                this.ShowTimeWindow = false;

            if (direction == "All")
            {
                // The X extents are animated over 500 ms.
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
                foreach (var chartData in this.ChannelDataVMCollection)
                {
                    var range = chartData.YAxis.GetMaximumRange();
                    if (chartData.AutoZoom)
                    {
                        // Auto-zoom channels fit the full data range.
                        chartData.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        if (chartData.YAxis.VisibleRange == null)
                        {
                            chartData.YAxis.VisibleRange = range;
                          
                        }
                        else
                        {
                            // The channel's own Min and Max are written into the existing range
                            // object in place.
                            chartData.YAxis.VisibleRange.Max = chartData.Max;
                            chartData.YAxis.VisibleRange.Min = chartData.Min;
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
                foreach (var chartData in this.ChannelDataVMCollection)
                {
                    var range = chartData.YAxis.GetMaximumRange();
                    if (chartData.AutoZoom)
                    {
                        chartData.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        // Non-auto-zoom axes only widen: visible 0..10 with data -2..8 becomes
                        // -2..10.
                        if ((double)range.Max > (double)chartData.YAxis.VisibleRange.Max)
                        {
                            chartData.YAxis.VisibleRange.Max = (double)range.Max;
                        }
                        if ((double)range.Min < (double)chartData.YAxis.VisibleRange.Min)
                        {
                            chartData.YAxis.VisibleRange.Min = (double)range.Min;
                        }
                    }
                }
            }
        }

        public void PrintChart(object visual)
        {
            // The command parameter from the view, the chart visual, is passed straight to the
            // service.
            this.printService.Print(visual);
        }
        public ICommand PrintChartCommand
        {
            get
            {
                if (printChartCommand == null)
                {
                    printChartCommand = new RelayCommand<object>((object chart) => this.PrintChart(chart));
                }
                return printChartCommand;
            }
        }

        public void ExportChartToBitmap(object visual)
        {
            this.printService.ExportElementToBitmap(visual);
        }

        public ICommand ExportChartToBitmapCommand
        {
            get
            {
                if (exportChartToBitmapCommand == null)
                {
                    exportChartToBitmapCommand = new RelayCommand<object>((object chart) => this.ExportChartToBitmap(chart));
                }
                return exportChartToBitmapCommand;
            }
        }

        /// <summary>
        /// Each channel gets a list of time stamps with empty values, then the values are filled in
        /// by the same index, which needs the X and Y counts to match.
        /// </summary>
        public void ExportChartToExcel()
        {
            Dictionary<string,List<IChartDataObject>> chartDataDictionary = new Dictionary<string,List<IChartDataObject>>();
            
            

            foreach (var chartDataVM in this.ChannelDataVMCollection)
            {
                List<IChartDataObject> chartData = new List<IChartDataObject>();
                foreach (var time in (chartDataVM.DataSeries as IDataSeries<TimeSpan, double>).XValues)
                {
                    chartData.Add(new TmpChartData(time, null));
                }
                int i = 0;
                foreach (var value in (chartDataVM.DataSeries as IDataSeries<TimeSpan, double>).YValues)
                {
                    chartData[i].Value = (float)value;
                    i++;
                }
                // The key reads "Drive:Name (Units)", or "Drive:Name" with no units. A repeated
                // key gets the channel number appended, e.g. "D1:Speed (rpm)" becomes "D1:Speed
                // (rpm)3", and a key that still collides makes Dictionary.Add throw.
                var keyString = chartDataVM.DriveName + ":" +
                                chartDataVM.Name +
                                (string.IsNullOrEmpty(chartDataVM.Units) ? string.Empty : " (" + chartDataVM.Units + ")");
                if (chartDataDictionary.ContainsKey(keyString))
                {
                    keyString = keyString + chartDataVM.ChannelNo;
                }
                chartDataDictionary.Add(keyString, chartData);
            }

            this.printService.ExportToExcel(chartDataDictionary);
            
        }

        public ICommand ExportChartToExcelCommand 
        {
            get
            {
                if (exportChartToExcelCommand == null)
                {
                    exportChartToExcelCommand = new RelayCommand(() => this.ExportChartToExcel(), () => this.CanExportChartToExcel);
                }
                return exportChartToExcelCommand;
            }
        }

        bool CanExportChartToExcel
        {
            get { return true; }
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
        /// A null or empty title counts as nothing read: the method returns false and leaves the
        /// channels untouched. Otherwise the old Y axes are removed and the channels rebuilt.
        /// </summary>
        public bool ReadScopeData()
        {
            string chartTitle;
            var values = multiDriveScope.ReadScopeDataFromFile(out chartTitle);
            if(!string.IsNullOrEmpty(chartTitle))
            {
                this.ChartTitle = chartTitle;
                foreach (var s in ChannelDataVMCollection)
                {
                    YAxes.Remove(s.YAxis);
                    s.DataSeries.Clear();
                    s.Reset();
                }
                this.ChannelDataVMCollection.Clear();
                InitializeChannels();
                if (values.Count() > 0)
                {
                    foreach (var c in channelDataVMCollection)
                    {
                        c.DataSeries.Clear();
                        c.Reset();
                    }
                    int j = 0;
                    // Value lists are paired with channels by position; lists beyond the channel
                    // count are skipped.
                    foreach (var value in values)
                    {
                        if (ChannelDataVMCollection.Count > j)
                        {
                            foreach (IChartDataObject o in value)
                            {
                                (ChannelDataVMCollection[j].DataSeries as XyDataSeries<TimeSpan, double>).Append(o.TimeStamp,
                                                                                                                 (double)o.Value);
                            }
                        }
                        j++;
                    }
                    OnPropertyChanged("ChannelDataVMCollection");
                    
                }
                // Stopping the timer inside its own handler makes it fire once, so the full zoom
                // runs on a later dispatcher tick, after the appended data is in the series.
                var timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval =  TimeSpan.FromSeconds(0.01);
                timer.Start();
                EventHandler zoomAfterUpdate = 
                        (sender, args) =>
                            {
                                timer.Stop();
                                this.ZoomExtentsAll("All");
                                timer = null;
                            };
                timer.Tick += zoomAfterUpdate; 
                return true;
            }
            return false;

        }

        /// <summary>
        /// Renumbers channel indexes from 0 in collection order and appends new view models and
        /// axes. The caller clears the old ones first, as ReadScopeData does.
        /// </summary>
        internal void InitializeChannels()
        {
            uint count = 0;
            foreach (var channel in multiDriveScope.ChannelCollection)
            {
                channel.Index = count;
                var channelDataVMItem = new ChannelDataVM(1, channel);
                channelDataVMItem.DataSeries = new XyDataSeries<TimeSpan, double>();
                // Unlike the Excel key, there is no space before the bracketed units.
                channelDataVMItem.DataSeries.SeriesName = channel.ParentDriveName + ":" +
                                                          channel.Name +
                                                          (string.IsNullOrEmpty(channel.Units)
                                                               ? string.Empty
                                                               : "(" + channel.Units + ")");

                // Cluster2D resampling is applied to every loaded channel.
                channelDataVMItem.ResamplingMode = ResamplingMode.Cluster2D;
                ChannelDataVMCollection.Add(channelDataVMItem);
                YAxes.Add(channelDataVMItem.YAxis);
                count++;
            }
        }

        bool CanReadScopeData
        {
            get { return true; }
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

        /// <summary>
        /// The viewer has no drive scopes: its series are saved in the order of its channels, the
        /// order of the multi-drive scope's ChannelCollection, with which the file pairs them. The
        /// X and Y lists stay parallel, so index i is the same channel in both.
        /// </summary>
        public void SaveScopeData()
        {
            List<System.Collections.IList> xValues = new List<System.Collections.IList>();
            List<System.Collections.IList> yValues = new List<System.Collections.IList>();
            foreach (ChannelDataVM channel in ChannelDataVMCollection)
            {
                xValues.Add(channel.DataSeries.XValues);
                yValues.Add(channel.DataSeries.YValues);
            }
            multiDriveScope.SaveScopeDataToFile(xValues, yValues);
        }

        bool CanSaveScopeData
        {
            get { return true; }
        }

        #region IDisposable
        /// <summary>
        /// Removing the handler stops the X axis from calling back into this view model after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            if (multiDriveScope !=null)
            {
                multiDriveScope = null;
            }
            XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
        }
        #endregion

        public string ChartTitle
        {
            get
            {
                return chartTitle;
            }
            set
            {
                chartTitle = value;
                OnPropertyChanged("ChartTitle");
            }
        }

        
        public bool IsMultiScope
        {
            // This viewer is always reported as a single-scope viewer.
            get { return false; }
        }

        bool isRubberBandZoom;
        public bool IsRubberBandZoom
        {
            get
            {
                return isRubberBandZoom;
            }
            set
            {
                // Both names are raised because IsMouseWheelZoom is always the inverse, so exactly
                // one zoom mode is on.
                isRubberBandZoom = value;
                OnPropertyChanged("IsRubberBandZoom");
                OnPropertyChanged("IsMouseWheelZoom");
            }
        }

        public bool IsMouseWheelZoom
        {
            get
            {
                return !isRubberBandZoom;
            }
        }

        bool showCrossHairs;
        public bool ShowCrossHairs
        {
            get
            {
                return showCrossHairs;
            }
            set
            {
                showCrossHairs = value;
                OnPropertyChanged("ShowCrossHairs");
            }
        }

        public bool ShowTimeWindow
        {
            get
            {
                return showTimeWindow;
            }
            set
            {
                // The field is set before the zoom runs, so the ZoomExtentsAll call below sees the
                // window off and does not set it again.
                showTimeWindow = value;
                if (!showTimeWindow)
                {
                    this.ZoomExtentsAll("All");
                }
                else
                {
                    this.SetTimeBaseExtent(this.ShowTimeWindow);
                }
                OnPropertyChanged("ShowTimeWindow");
            }
        }

        public double TimeWindowSecs
        {
            get
            {
                return timeWindowSecs;
            }
            set
            {
                // The new width is applied to the chart only while the window is on; otherwise it
                // is just stored.
                timeWindowSecs = value;
                if (this.ShowTimeWindow)
                {
                    this.SetTimeBaseExtent(this.ShowTimeWindow);
                }
                OnPropertyChanged("TimeWindowSecs");
            }
        }

        public IViewportManager ViewportManager
        {
            get
            {
                return _viewportManager;
            }
        }

        public TimeSpanAxis XAxis
        {
            get
            {
                return xAxis;
            }
        }

        bool xAxisDragEnabled;
        public bool XAxisDragEnabled
        {
            get
            {
                return xAxisDragEnabled;
            }
            set
            {
                xAxisDragEnabled = value;
                OnPropertyChanged("XAxisDragEnabled");
            }
        }

        public ThreadSafeAxisCollection YAxes
        {
            get
            {
                return this.yAxes;
            }
            set
            {
                // Replacing the collection raises YAxes so the view rebinds to the new instance.
                this.yAxes = value;
                OnPropertyChanged("YAxes");
            }
        }

        bool yAxisDragEnabled;
        public bool YAxisDragEnabled
        {
            get
            {
                return yAxisDragEnabled;
            }
            set
            {
                yAxisDragEnabled = value;
                OnPropertyChanged("YAxisDragEnabled");
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            // Same null-guarded notify pattern as the other view models.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
