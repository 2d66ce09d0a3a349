using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Media;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// Keeps one drive's scope channels: all the channels the program offers, each with its index,
    /// its drive's name and a colour from the start, so that a scope showing the first few of them
    /// keeps their settings when the channel count changes.
    /// </summary>
    public class ScopeChannelManager : IScopeChannelManager
    {
        #region ---- Private members ----

        /// <summary>
        /// The program offers channels 1 to 7.
        /// </summary>
        private const int MAX_NO_CHANNELS = 7;

        /// <summary>
        /// One colour per channel, the first four being those of the drive chart.
        /// </summary>
        private static readonly Color[] channelColors = { Colors.Red, Colors.Blue, Colors.Green, Colors.Purple, Colors.Orange, Colors.Brown, Colors.Black };

        private IDriveParameterService2 parameterService;
        private IPAddress parentDriveIpAddress;
        private List<IScopeChannel3> scopeChannels = new List<IScopeChannel3>();

        #endregion

        public ScopeChannelManager(IDriveParameterService2 parameterService, IPAddress parentDriveIpAddress, string parentDriveName)
        {
            this.parameterService = parameterService;
            this.parentDriveIpAddress = parentDriveIpAddress;

            for (uint i = 0; i < MAX_NO_CHANNELS; i++)
            {
                scopeChannels.Add(new ScopeChannel { Index = i, ParentDriveName = parentDriveName, Color = channelColors[i] });
            }
        }

        #region --- Public properties ---

        public List<IScopeChannel3> ScopeChannels
        {
            get { return scopeChannels; }
        }

        #endregion

        #region --- Public methods ---

        public void SetChannel(uint channelNo, long parameterTag, string name)
        {
            ScopeChannel channel = (ScopeChannel)scopeChannels[(int)channelNo - 1];
            IParameterNameInfo1 nameInfo = parameterService.GetParameterNameInfo(parentDriveIpAddress, parameterTag) as IParameterNameInfo1;

            // One update, so the channel reports one change; the drawing settings stay as they were.
            channel.UpdateChannel((uint)parameterTag, String.IsNullOrEmpty(name) ? nameInfo.Name : name, nameInfo.Units, channel.Color, channel.AutoScale, channel.Max, channel.Min, nameInfo.Type, channel.LineWidth);
        }

        public void SetChannels(IEnumerable<IScopeChannel2> channels)
        {
            int i = 0;
            foreach (IScopeChannel2 saved in channels.Take(MAX_NO_CHANNELS))
            {
                ((ScopeChannel)scopeChannels[i]).UpdateChannel(saved.ParameterTag, saved.Name, saved.Units, ((IScopeChannel3)saved).Color, saved.AutoScale, saved.Max, saved.Min, saved.ParameterType, saved.LineWidth);
                i++;
            }
        }

        #endregion
    }
}
