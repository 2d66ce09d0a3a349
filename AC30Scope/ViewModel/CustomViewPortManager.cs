using SciChart.Charting.ViewportManagers;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// The viewport manager of the scope charts. The view models set the X axis's visible range
    /// themselves (the time window) and zoom to the data through AnimateZoomExtentsX, which the
    /// default manager does once the chart surface is attached.
    /// </summary>
    class CustomViewPortManager : DefaultViewportManager
    {
    }
}
