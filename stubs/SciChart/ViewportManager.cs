// Stand-in for the SciChart charting library: its viewport manager, which zooms the axes of the
// surface it is attached to. Nothing is drawn, so a zoom takes effect at once, without animation.
using System;
using SciChart.Charting.Visuals;

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
        void AttachSciChartSurface(ISciChartSurface scs);

        void AnimateZoomExtentsX(TimeSpan duration);
    }

    /// <summary>
    /// Zooms the X axis of its surface to the data; without a surface there is nothing to zoom.
    /// </summary>
    public class DefaultViewportManager : IViewportManager
    {
        private ISciChartSurface surface;

        public void AttachSciChartSurface(ISciChartSurface scs)
        {
            surface = scs;
        }

        public void AnimateZoomExtentsX(TimeSpan duration)
        {
            if (surface != null && surface.XAxis != null)
            {
                surface.XAxis.VisibleRange = surface.XAxis.GetMaximumRange();
            }
        }
    }
}
