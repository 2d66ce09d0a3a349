using System;
using System.ComponentModel;
using System.Windows.Media;
using ProjectArchiveSvc;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// One scope channel on the chart: the channel's settings, read from and written to the scope
    /// channel itself, its data series (set by the owner, an XyDataSeries of TimeSpan and double)
    /// and its own Y axis. The axis's Id, YAxisId, is the scope id then the channel number, so the
    /// channels of one scope are found by the scope id at its start.
    /// </summary>
    class ChannelDataVM : INotifyPropertyChanged, IRenderableSeriesViewModel, IDisposable
    {
        readonly IScopeChannel channel;
        IDataSeries dataSeries;
        ResamplingMode resamplingMode;
        bool isVisible = true;
        bool scopeCapturing;

        /// <summary>
        /// The Y axis starts showing the channel's own Min to Max.
        /// </summary>
        public ChannelDataVM(uint scopeId, IScopeChannel channel)
        {
            this.channel = channel;
            this.ScopeId = scopeId;
            this.YAxisId = scopeId + "_" + channel.ChannelNo;
            this.YAxis = new NumericAxis() { Id = this.YAxisId, VisibleRange = new DoubleRange(this.Min, this.Max) };
            this.LastTimeStampChart = TimeSpan.MinValue;

            IScopeChannel3 channel3 = channel as IScopeChannel3;
            if (channel3 != null)
            {
                channel3.ChannelChanged += Channel_ChannelChanged;
            }
        }

        /// <summary>
        /// A change to the scope channel (its parameter, name, units, scale or colour) refreshes
        /// every binding.
        /// </summary>
        void Channel_ChannelChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(string.Empty);
        }

        public uint ScopeId { get; private set; }

        public string ChannelNo
        {
            get { return channel.ChannelNo.ToString(); }
        }

        public string Name
        {
            get { return channel.Name; }
        }

        public string Units
        {
            get { return channel.Units; }
        }

        public string DriveName
        {
            get { return channel.ParentDriveName; }
        }

        public uint ParameterTag
        {
            get { return ((IScopeChannel1)channel).ParameterTag; }
        }

        /// <summary>
        /// On, the Y axis zooms to the data; off, it keeps Min to Max.
        /// </summary>
        public bool AutoZoom
        {
            get { return ((IScopeChannel2)channel).AutoScale; }
            set
            {
                ((IScopeChannel2)channel).AutoScale = value;
                OnPropertyChanged("AutoZoom");
            }
        }

        public double Max
        {
            get { return ((IScopeChannel2)channel).Max; }
            set
            {
                ((IScopeChannel2)channel).Max = value;
                OnPropertyChanged("Max");
            }
        }

        public double Min
        {
            get { return ((IScopeChannel2)channel).Min; }
            set
            {
                ((IScopeChannel2)channel).Min = value;
                OnPropertyChanged("Min");
            }
        }

        public Color Color
        {
            get { return ((IScopeChannel3)channel).Color; }
            set
            {
                ((IScopeChannel3)channel).Color = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Set by the scope's view model while its scope captures, when the channel can't be
        /// edited.
        /// </summary>
        public bool ScopeCapturing
        {
            get { return scopeCapturing; }
            set
            {
                scopeCapturing = value;
                OnPropertyChanged("ScopeCapturing");
            }
        }

        public IDataSeries DataSeries
        {
            get { return dataSeries; }
            set
            {
                dataSeries = value;
                OnPropertyChanged("DataSeries");
            }
        }

        public ResamplingMode ResamplingMode
        {
            get { return resamplingMode; }
            set
            {
                resamplingMode = value;
                OnPropertyChanged("ResamplingMode");
            }
        }

        public NumericAxis YAxis { get; private set; }

        public string YAxisId { get; private set; }

        /// <summary>
        /// The time stamp of the last point added, TimeSpan.MinValue until one is added or after
        /// Reset.
        /// </summary>
        public TimeSpan LastTimeStampChart { get; private set; }

        /// <summary>
        /// Appends one sample; a sample without a value goes in as a gap (NaN). When addNullFirst
        /// is set on the first point of a batch, a gap goes in before it, so the line is broken
        /// where samples are missing.
        /// </summary>
        public void AddSeriesData(IChartDataObject point, bool addNullFirst, bool isFirstPoint)
        {
            if (addNullFirst && isFirstPoint)
            {
                AddNullData();
            }
            ((IXyDataSeries<TimeSpan, double>)DataSeries).Append(point.TimeStamp, point.Value.HasValue ? point.Value.Value : double.NaN);
            LastTimeStampChart = point.TimeStamp;
        }

        /// <summary>
        /// Appends a gap (NaN) at the last point's time; before any point there is no line to
        /// break, so nothing is added.
        /// </summary>
        public void AddNullData()
        {
            if (LastTimeStampChart != TimeSpan.MinValue)
            {
                ((IXyDataSeries<TimeSpan, double>)DataSeries).Append(LastTimeStampChart, double.NaN);
            }
        }

        /// <summary>
        /// Forgets the last point, after the owner has cleared the data series.
        /// </summary>
        public void Reset()
        {
            LastTimeStampChart = TimeSpan.MinValue;
        }

        /// <summary>
        /// Stops following the scope channel's changes.
        /// </summary>
        public void Dispose()
        {
            IScopeChannel3 channel3 = channel as IScopeChannel3;
            if (channel3 != null)
            {
                channel3.ChannelChanged -= Channel_ChannelChanged;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
