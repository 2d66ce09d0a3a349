// Stand-in for the SciChart charting library: its chart surface, a control that joins an X axis,
// Y axes, series and a viewport manager, and draws nothing.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// What an axis and a viewport manager need of the surface that shows them.
    /// </summary>
    public interface ISciChartSurface
    {
        IAxis XAxis { get; }

        /// <summary>
        /// The series shown: IRenderableSeriesViewModel items.
        /// </summary>
        IEnumerable SeriesSource { get; }
    }

    /// <summary>
    /// A chart: XAxis, YAxes, SeriesSource (items implementing IRenderableSeriesViewModel, drawn
    /// against the Y axis whose Id is their YAxisId) and ViewportManager are bound to the view
    /// model. It makes itself the ParentSurface of its axes, so they find their data, and attaches
    /// itself to its viewport manager.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            "XAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnXAxisChanged));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            "YAxes", typeof(AxisCollection), typeof(SciChartSurface), new PropertyMetadata(null, OnYAxesChanged));

        public static readonly DependencyProperty SeriesSourceProperty = DependencyProperty.Register(
            "SeriesSource", typeof(IEnumerable), typeof(SciChartSurface), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register(
            "ViewportManager", typeof(IViewportManager), typeof(SciChartSurface), new PropertyMetadata(null, OnViewportManagerChanged));

        public IAxis XAxis
        {
            get { return (IAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public AxisCollection YAxes
        {
            get { return (AxisCollection)GetValue(YAxesProperty); }
            set { SetValue(YAxesProperty, value); }
        }

        public IEnumerable SeriesSource
        {
            get { return (IEnumerable)GetValue(SeriesSourceProperty); }
            set { SetValue(SeriesSourceProperty, value); }
        }

        public IViewportManager ViewportManager
        {
            get { return (IViewportManager)GetValue(ViewportManagerProperty); }
            set { SetValue(ViewportManagerProperty, value); }
        }

        /// <summary>
        /// Sets the X axis and every Y axis to the range that shows all of their data.
        /// </summary>
        public void ZoomExtents()
        {
            if (XAxis != null)
            {
                XAxis.VisibleRange = XAxis.GetMaximumRange();
            }
            if (YAxes != null)
            {
                foreach (IAxis axis in YAxes)
                {
                    axis.VisibleRange = axis.GetMaximumRange();
                }
            }
        }

        private static void OnXAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetParentSurface((IAxis)e.OldValue, null);
            SetParentSurface((IAxis)e.NewValue, (SciChartSurface)d);
        }

        /// <summary>
        /// Follows the axes added to and removed from the bound collection too.
        /// </summary>
        private static void OnYAxesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SciChartSurface surface = (SciChartSurface)d;
            AxisCollection oldAxes = e.OldValue as AxisCollection;
            if (oldAxes != null)
            {
                oldAxes.CollectionChanged -= surface.YAxes_CollectionChanged;
                foreach (IAxis axis in oldAxes)
                {
                    SetParentSurface(axis, null);
                }
            }
            AxisCollection newAxes = e.NewValue as AxisCollection;
            if (newAxes != null)
            {
                newAxes.CollectionChanged += surface.YAxes_CollectionChanged;
                foreach (IAxis axis in newAxes)
                {
                    SetParentSurface(axis, surface);
                }
            }
        }

        private void YAxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IAxis axis in e.OldItems)
                {
                    SetParentSurface(axis, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IAxis axis in e.NewItems)
                {
                    SetParentSurface(axis, this);
                }
            }
        }

        private static void OnViewportManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IViewportManager viewportManager = e.NewValue as IViewportManager;
            if (viewportManager != null)
            {
                viewportManager.AttachSciChartSurface((SciChartSurface)d);
            }
        }

        private static void SetParentSurface(IAxis axis, ISciChartSurface surface)
        {
            if (axis != null)
            {
                axis.ParentSurface = surface;
            }
        }
    }
}
