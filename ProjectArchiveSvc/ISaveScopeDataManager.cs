/*
 * Versioned interface for named channel setups and scope traces kept in files. Setups are read
 * into SavedChannelSetups, and one can be selected and deleted. A capture can be written out with
 * its channels, or read back as channels plus their samples.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Saved channel setups and scope trace files.
    /// </summary>
    public interface ISaveScopeDataManager
    {
        IEnumerable<ISaveChannelSetup> SavedChannelSetups { get; }
        ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        void ReadChannelSetupFromFile();
        void DeleteSelectedChannelSetup();
        void SaveChannelSetupToFile(IEnumerable<IScopeChannel> channels, string channelCollectionName);
        /// <summary>
        /// Returns the channels; each channel's samples and the file's name come through the out
        /// parameters.
        /// </summary>
        IEnumerable<IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, out string scopeDataFileName);
    }

    public interface ISaveScopeDataManager1 : ISaveScopeDataManager
    {
        void SaveScopeData(IEnumerable<IList> xValues, IEnumerable<IList> yValues, IEnumerable<IScopeChannel> scopeChannels);
    }

    /// <summary>
    /// A named channel setup.
    /// </summary>
    public interface ISaveChannelSetup
    {
        Guid Id { get; }
        string Name { get; }
        List<IScopeChannel2> ScopeChannelList { get; }
    }
}
