// Stand-in for the SciChart charting library: its ranges, with plain working behaviour.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range of axis values, from Min to Max; Diff is Max minus Min.
    /// </summary>
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        IComparable Diff { get; }
    }

    /// <summary>
    /// A range of one value type. Two ranges of one type with the same Min and Max are equal.
    /// </summary>
    public abstract class Range<T> : IRange where T : IComparable
    {
        protected Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }

        public T Max { get; set; }

        public abstract T Diff { get; }

        IComparable IRange.Min
        {
            get { return Min; }
            set { Min = (T)value; }
        }

        IComparable IRange.Max
        {
            get { return Max; }
            set { Max = (T)value; }
        }

        IComparable IRange.Diff
        {
            get { return Diff; }
        }

        public override bool Equals(object obj)
        {
            Range<T> other = obj as Range<T>;
            return other != null && other.GetType() == GetType() && Min.CompareTo(other.Min) == 0 && Max.CompareTo(other.Max) == 0;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public override string ToString()
        {
            return Min + " to " + Max;
        }
    }

    /// <summary>
    /// A range of numbers, as a value axis shows.
    /// </summary>
    public class DoubleRange : Range<double>
    {
        public DoubleRange(double min, double max) : base(min, max)
        {
        }

        public override double Diff
        {
            get { return Max - Min; }
        }
    }

    /// <summary>
    /// A range of times, as a time axis shows.
    /// </summary>
    public class TimeSpanRange : Range<TimeSpan>
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max) : base(min, max)
        {
        }

        public override TimeSpan Diff
        {
            get { return Max - Min; }
        }
    }

    /// <summary>
    /// Builds the range that fits the type of its bounds.
    /// </summary>
    public static class RangeFactory
    {
        /// <summary>
        /// TimeSpan bounds give a TimeSpanRange; any other numbers a DoubleRange.
        /// </summary>
        public static IRange NewRange(IComparable min, IComparable max)
        {
            if (min is TimeSpan)
            {
                return new TimeSpanRange((TimeSpan)min, (TimeSpan)max);
            }
            return new DoubleRange(Convert.ToDouble(min), Convert.ToDouble(max));
        }
    }
}
