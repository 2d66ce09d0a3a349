/*
 * XML-serializable format of a scope recording: the channel setup plus one x/y series per channel,
 * in the same order, with x as ticks and y as nullable floats.
 */
using System;
using System.Collections.Generic;

namespace HttpProjectArchiveSvc
{
    [Serializable]
    public class ScopeDataSaveObjectList
    {
        public List<ScopeChannel> ScopeChannels { get; set; }
        public List<ScopeDataSaveObject> ScopeDataList { get; set; }

        public ScopeDataSaveObjectList()
        {
            ScopeDataList = new List<ScopeDataSaveObject>();
            ScopeChannels = new List<ScopeChannel>();
        }

        public void Add(ScopeDataSaveObject chartDataSaveObject)
        {
            ScopeDataList.Add(chartDataSaveObject);
        }

        public void AddChannelSetup(IEnumerable<ProjectArchiveSvc.IScopeChannel> scopeChannels)
        {
            foreach (ProjectArchiveSvc.IScopeChannel channel in scopeChannels)
            {
                // A channel of any other type throws InvalidCastException.
                ScopeChannels.Add((ScopeChannel)channel);
            }
        }

        /// <summary>
        /// Only the data series are emptied; the channels stay.
        /// </summary>
        public void Clear()
        {
            ScopeDataList.Clear();
        }
    }

    [Serializable]
    public class ScopeDataSaveObject
    {
        /// <summary>
        /// xValues[i] pairs with yValues[i] to form one sample.
        /// </summary>
        public List<long> xValues { get; set; }
        public List<float?> yValues { get; set; }

        public ScopeDataSaveObject()
        {
            xValues = new List<long>();
            yValues = new List<float?>();
        }
    }
}
