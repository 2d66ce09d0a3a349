/*
 * Holds one time-stamped row of samples, one float per scope channel. Rows order by time stamp,
 * and cloning copies the value list, so a clone and its source can change their values separately.
 */
using System;
using System.Collections.Generic;

namespace HttpProjectArchiveSvc
{
  internal class ByteEntry : IComparable, ICloneable
  {
    public ByteEntry(TimeSpan timeStamp)
    {
      this.TimeStamp = timeStamp;
      this.Values = new List<float>();
    }

    public TimeSpan TimeStamp { get; set; }

    /// <summary>
    /// One value will be added for each scope channel
    /// </summary>
    public List<float> Values { get; set; }

    public override string ToString()
    {
      return this.TimeStamp + " : " + string.Join(", ", this.Values);
    }

    #region IComparable Members

    /// <summary>
    /// A null argument returns 1, so any entry sorts after null. Otherwise only the time stamps are
    /// compared.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj == null)
        return 1;

      ByteEntry dataObj = obj as ByteEntry;
      return this.TimeStamp.CompareTo(dataObj.TimeStamp);
    }

    #endregion

    #region IComparer<ByteEntry> Members

    /// <summary>
    /// Orders two entries by time stamp, ascending. For example, x at 2 s and y at 1 s gives 1.
    /// </summary>
    public int Compare(ByteEntry x, ByteEntry y)
    {
      if (x.TimeStamp == y.TimeStamp)
        return 0;
      else if(x.TimeStamp > y.TimeStamp)
        return 1;
      else // (x.TimeStamp < y.TimeStamp)
        return -1;
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
      // The clone gets its own copy of the Values list.
      ByteEntry clone = (ByteEntry)this.MemberwiseClone();
      clone.Values = new List<float>(this.Values);
      return clone;
    }

    #endregion
  }
}
