// Stand-in for the SciChart charting library: the resampling modes a series is drawn with. Nothing
// is drawn here, so the mode is only kept.
namespace SciChart.Data.Numerics
{
    /// <summary>
    /// How a series with more points than pixels is thinned out for drawing.
    /// </summary>
    public enum ResamplingMode
    {
        Auto,
        Cluster2D
    }
}
