// Stand-in for the SciChart charting library: what a chart surface reads of each series view model
// it is bound to.
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// One series of a chart: its data, drawn against the Y axis whose Id is YAxisId.
    /// </summary>
    public interface IRenderableSeriesViewModel
    {
        IDataSeries DataSeries { get; }
        string YAxisId { get; }
    }
}
