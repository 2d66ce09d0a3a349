/*
 * Holds one chart point: a time stamp and a float value that may be null.
 */
using System;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    public class ChartDataObject : IChartDataObject
    {
        public float? Value { get; set; }

        public TimeSpan TimeStamp { get; set; }

        public override string ToString()
        {
            return this.TimeStamp + " : " + this.Value;
        }
    }

}
