using System;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// One sample of one channel: its time stamp and value.
    /// </summary>
    public interface IChartDataObject
    {
        float? Value { get; set; }
        TimeSpan TimeStamp { get; set; }
    }
}
