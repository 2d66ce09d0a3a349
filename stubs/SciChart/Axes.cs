// Stand-in for the SciChart charting library: its axes, which keep their visible range and compute
// the range of the data drawn against them. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// An axis of a chart surface; ParentSurface is set by the surface that shows it.
    /// </summary>
    public interface IAxis
    {
        string Id { get; set; }
        IRange VisibleRange { get; set; }
        IRange DataRange { get; }
        ISciChartSurface ParentSurface { get; set; }

        IRange GetMaximumRange();
    }

    /// <summary>
    /// The Y axes of a chart.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    /// <summary>
    /// Keeps the visible range, raising VisibleRangeChanged when it changes to a different range.
    /// The data range is that of the series on the parent surface that are drawn against this axis:
    /// all of them for the surface's X axis, those whose YAxisId is this axis's Id for a Y axis.
    /// </summary>
    public abstract class AxisBase : IAxis
    {
        private IRange visibleRange;

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public string Id { get; set; }

        public string TextFormatting { get; set; }

        public string CursorTextFormatting { get; set; }

        public ISciChartSurface ParentSurface { get; set; }

        public IRange VisibleRange
        {
            get { return visibleRange; }
            set
            {
                if (Equals(visibleRange, value))
                {
                    return;
                }
                IRange oldRange = visibleRange;
                visibleRange = value;
                if (VisibleRangeChanged != null)
                {
                    VisibleRangeChanged(this, new VisibleRangeChangedEventArgs(oldRange, value));
                }
            }
        }

        /// <summary>
        /// The visible range while no series on the surface holds data for this axis.
        /// </summary>
        public IRange DataRange
        {
            get
            {
                IRange dataRange = null;
                if (ParentSurface != null && ParentSurface.SeriesSource != null)
                {
                    bool isXAxis = ParentSurface.XAxis == this;
                    foreach (IRenderableSeriesViewModel series in ParentSurface.SeriesSource.OfType<IRenderableSeriesViewModel>())
                    {
                        if (series.DataSeries == null || (!isXAxis && series.YAxisId != Id))
                        {
                            continue;
                        }
                        IRange seriesRange = isXAxis ? series.DataSeries.XRange : series.DataSeries.YRange;
                        if (seriesRange == null)
                        {
                            continue;
                        }
                        if (dataRange == null)
                        {
                            dataRange = seriesRange;
                        }
                        else
                        {
                            IComparable min = seriesRange.Min.CompareTo(dataRange.Min) < 0 ? seriesRange.Min : dataRange.Min;
                            IComparable max = seriesRange.Max.CompareTo(dataRange.Max) > 0 ? seriesRange.Max : dataRange.Max;
                            dataRange = RangeFactory.NewRange(min, max);
                        }
                    }
                }
                return dataRange ?? VisibleRange;
            }
        }

        /// <summary>
        /// The range that shows all the data of this axis.
        /// </summary>
        public IRange GetMaximumRange()
        {
            return DataRange;
        }
    }

    /// <summary>
    /// A value axis.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>
    /// A time axis.
    /// </summary>
    public class TimeSpanAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.Visuals.Events
{
    /// <summary>
    /// The visible range of an axis before and after a change.
    /// </summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange)
        {
            OldVisibleRange = oldVisibleRange;
            NewVisibleRange = newVisibleRange;
        }

        public IRange OldVisibleRange { get; private set; }

        public IRange NewVisibleRange { get; private set; }
    }
}
