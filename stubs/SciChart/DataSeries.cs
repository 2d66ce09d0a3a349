// Stand-in for the SciChart charting library: its data series, which keep their points in plain
// lists.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// The points of one chart line. XRange and YRange are null while the series holds no value.
    /// </summary>
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        /// <summary>
        /// At most this many points are kept: appending to a full series drops the oldest. Null
        /// keeps every point.
        /// </summary>
        int? FifoCapacity { get; set; }

        IList XValues { get; }
        IList YValues { get; }
        bool HasValues { get; }
        IRange XRange { get; }
        IRange YRange { get; }

        void Clear();
    }

    public interface IDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        new IList<TX> XValues { get; }
        new IList<TY> YValues { get; }

        void Append(TX x, TY y);
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
    }

    /// <summary>
    /// Points with one Y value each, kept in the order they are appended.
    /// </summary>
    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public string SeriesName { get; set; }

        public int? FifoCapacity { get; set; }

        public IList<TX> XValues
        {
            get { return xValues; }
        }

        public IList<TY> YValues
        {
            get { return yValues; }
        }

        IList IDataSeries.XValues
        {
            get { return xValues; }
        }

        IList IDataSeries.YValues
        {
            get { return yValues; }
        }

        public bool HasValues
        {
            get { return xValues.Count > 0; }
        }

        public IRange XRange
        {
            get { return GetRange(xValues); }
        }

        /// <summary>
        /// NaN values, the gaps in a line, take no part in it.
        /// </summary>
        public IRange YRange
        {
            get { return GetRange(yValues); }
        }

        public void Append(TX x, TY y)
        {
            xValues.Add(x);
            yValues.Add(y);
            if (FifoCapacity.HasValue && xValues.Count > FifoCapacity.Value)
            {
                xValues.RemoveAt(0);
                yValues.RemoveAt(0);
            }
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
        }

        private static IRange GetRange<T>(List<T> values) where T : IComparable
        {
            bool found = false;
            T min = default(T);
            T max = default(T);
            foreach (T value in values)
            {
                if (value is double && double.IsNaN((double)(object)value))
                {
                    continue;
                }
                if (!found || value.CompareTo(min) < 0)
                {
                    min = value;
                }
                if (!found || value.CompareTo(max) > 0)
                {
                    max = value;
                }
                found = true;
            }
            return found ? RangeFactory.NewRange(min, max) : null;
        }
    }
}
