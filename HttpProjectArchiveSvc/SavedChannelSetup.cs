/*
 * XML-serializable model of saved channel setups. Each setup has a Guid Id, a name and concrete
 * ScopeChannel objects, and the collection is the root written to the setup file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace HttpProjectArchiveSvc
{
    [Serializable]
    public class SavedChannelSetup : ProjectArchiveSvc.ISaveChannelSetup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public List<ScopeChannel> ScopeChannels { get; set; }
        
        /// <summary>
        /// Builds a new list on each call; XmlIgnore keeps this copy out of the XML.
        /// </summary>
        [XmlIgnore]
        public List<ProjectArchiveSvc.IScopeChannel2> ScopeChannelList { get { return ScopeChannels.Cast<ProjectArchiveSvc.IScopeChannel2>().ToList(); } }
     
        public SavedChannelSetup()
        {
            ScopeChannels = new List<ScopeChannel>();
        }
    }

    [Serializable]
    public class SavedChannelSetupCollection 
    {
        public List<SavedChannelSetup> ScopeChannelSetups { get { return scopeChannelSetups; } set { scopeChannelSetups = value; } }
        private List<SavedChannelSetup> scopeChannelSetups = new List<SavedChannelSetup>();
    }

    
}
