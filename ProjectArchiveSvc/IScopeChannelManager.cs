using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Keeps one drive's scope channels.
    /// </summary>
    public interface IScopeChannelManager
    {
        /// <summary>
        /// Every channel the scope offers, in channel order; a scope shows the first ChannelCount.
        /// </summary>
        List<IScopeChannel3> ScopeChannels { get; }

        /// <summary>
        /// Sets channel channelNo (one-based) to a drive parameter; its name, units and type come
        /// from the drive, the name only when none is given.
        /// </summary>
        void SetChannel(uint channelNo, long parameterTag, string name);

        /// <summary>
        /// Copies saved channels onto the channels in the same position.
        /// </summary>
        void SetChannels(IEnumerable<IScopeChannel2> channels);
    }
}
