/*
 * Combines several drive scopes, keyed by their drive's IP address text, into one scope. It
 * forwards their capture events and keeps one flat channel collection that is rebuilt from all
 * scopes whenever one is added, removed or changes its channels. Captures run on one thread per
 * scope. When StopCapture is called, or when a scope reports a stop and no scope is still
 * capturing, the threads are aborted and ScopeCaptureStopped is raised. Reading saved scope data
 * replaces the channel collection with the channels stored in the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;

using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    public class MultiDriveScope : IMultiDriveScope3
    {
        #region ---- Private members ----

        /// <summary>
        /// Folder under the user's local application data that holds the special scope variables
        /// file. It is created on demand by CreateSpecialScopeVariablesFile.
        /// </summary>
        private static readonly string applDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\AC30Scope";
        private static readonly string specialVarXmlFile = applDataFolder + "\\SpecialScopeVariables.xml";

        private IProjectArchiveSvcFactory1 projectArchiveSvcFactory;
        /// <summary>
        /// Id handed to the factory for the next scope. It grows by one per added scope and returns
        /// to zero only when the last scope is removed, so ids are not reused while other scopes
        /// remain: add A (0) and B (1), remove A, and C gets 2.
        /// </summary>
        private uint lastScopeId;
        private Dictionary<string, IDriveScope1> scopes = new Dictionary<string, IDriveScope1>();
        private SaveScopeManager saveScopeDataManager;
        /// <summary>
        /// Flat list of the channels of all scopes, in dictionary enumeration order. The same list
        /// is handed out by ChannelCollection, so listeners see Clear and Add as they happen.
        /// </summary>
        private ObservableCollection<IScopeChannel> channelCollection = new ObservableCollection<IScopeChannel>();
        private Dictionary<uint, int> channelIndexStart = new Dictionary<uint,int>();
        /// <summary>
        /// One thread per scope for each StartCapture call. KillScopeThreads aborts and clears
        /// them.
        /// </summary>
        private List<Thread> threads = new List<Thread>();
        /// <summary>
        /// Target of the out parameter when reading a file. It keeps the last data that was read.
        /// </summary>
        private IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels;

        #endregion

        #region ---- Public properties ----

        public event EventHandler DataCaptured;
        public event EventHandler ScopeChannelsChanged;
        public event EventHandler ScopeCaptureStopped;

        public ObservableCollection<IScopeChannel> ChannelCollection 
        {
            get { return channelCollection; }
        }

        /// <summary>
        /// True only when every scope reports a lock, and true when there are no scopes. Any
        /// exception from a scope makes the answer false.
        /// </summary>
        public bool IsPTPLocked
        {
            get
            {
                try
                {
                    foreach (IDriveScope1 ds in scopes.Values)
                    {
                        if (ds.IsPTPLocked == false)
                            return false;
                    }
                    return true;
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// The manager is created on first access and then reused.
        /// </summary>
        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (saveScopeDataManager == null)
                    saveScopeDataManager = new SaveScopeManager();
                return saveScopeDataManager;
            }
        }

        public Dictionary<string, IDriveScope1> Scopes
        {
            get { return scopes; }
        }

        public bool ScopeCapturing { get; private set; }


        #endregion

        public MultiDriveScope(IProjectArchiveSvcFactory1 projectArchiveSvcFactory)
        {
            this.projectArchiveSvcFactory = projectArchiveSvcFactory;
        }


        #region --- Public methods, scope and channel setup ---

        /// <summary>
        /// Returns null when the drive is null or a scope for that address already exists.
        /// Otherwise it creates the scope, subscribes to its three events and rebuilds the
        /// channels.
        /// </summary>
        public IDriveScope1 AddScope(ISimpleDriveInfo1 drive)
        {
            if (drive != null && !scopes.ContainsKey(drive.IpAddress.ToString()))
            {
                IDriveScope1 newScope = projectArchiveSvcFactory.CreateDriveScope(lastScopeId, drive.DriveName, drive.IpAddress) as IDriveScope1;
                newScope.DataCaptured += new EventHandler(DriveScope_DataCaptured);
                newScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
                newScope.ScopeCaptureStopped += DriveScope_ScopeCaptureStopped;
                scopes.Add(newScope.ParentDriveIpAddress.ToString(), newScope);
                // The rebuild raises ScopeChannelsChanged, so listeners see the new scope's
                // channels right away.
                InitializeChannels();
                lastScopeId++;
                return newScope;
            }
            return null;
        }

        /// <summary>
        /// The channels read from the file replace the live channel collection, and the sample data
        /// is both stored and returned.
        /// </summary>
        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
     	    IEnumerable<IScopeChannel2> scopeChannels = SaveScopeDataManager.ReadScopeDataFromFile(out scopeDataAllChannels, out scopeDataFileName);
            UpdateChannelSetup(scopeChannels.ToList());
            return scopeDataAllChannels;
        }

        /// <summary>
        /// Numbers the channels 0 to n-1 across the whole list, unlike InitializeChannels, which
        /// restarts at 0 for each scope. Three channels from a file get indices 0, 1 and 2, shown
        /// as ChannelNo 1, 2 and 3.
        /// </summary>
        private void UpdateChannelSetup(List<IScopeChannel2> scopeChannels)
        {
            ChannelCollection.Clear();
            uint ind = 0;
            foreach (IScopeChannel2 channel in scopeChannels)
            {
                channel.Index = ind;
                ChannelCollection.Add(channel);
                ind++;
            }

            if (ScopeChannelsChanged != null)
                ScopeChannelsChanged(this, new EventArgs());
        }

        public void SaveScopeDataToFile()
        {
            // This should NOT be used
        }

        /// <summary>
        /// Passes a list snapshot of the current channels. The cast throws InvalidCastException if
        /// the manager does not implement ISaveScopeDataManager1.
        /// </summary>
        public void SaveScopeDataToFile(IEnumerable<System.Collections.IList> xValues, IEnumerable<System.Collections.IList> yValues)
        {
            ((ISaveScopeDataManager1)this.SaveScopeDataManager).SaveScopeData(xValues, yValues, this.ChannelCollection.ToList());
        }

        /// <summary>
        /// Writes the embedded XML resource to the file, replacing any existing file, after
        /// creating the folder if needed, and then shows a message box with the path.
        /// </summary>
        public void CreateSpecialScopeVariablesFile()
        {
            if (!Directory.Exists(applDataFolder))
                Directory.CreateDirectory(applDataFolder);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(HttpProjectArchiveSvc.Properties.Resources.SpecialScopeVariables_xml);
            doc.Save(specialVarXmlFile);
            System.Windows.MessageBox.Show(specialVarXmlFile + " created.");
        }
        #endregion

        #region --- Private methods ---

        void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            InitializeChannels();
        }

        /// <summary>
        /// The index restarts at 0 for each scope, so two scopes with two channels each give
        /// indices 0, 1, 0, 1. The foreach casts each scope to IDriveScope4 and throws if a scope
        /// lacks that interface.
        /// </summary>
        private void InitializeChannels()
        {
            ChannelCollection.Clear();
            uint ind = 0;
            foreach (IDriveScope4 scope in scopes.Values)
            {
                ind = 0;
                foreach (IScopeChannel channel in scope.CurrentScopeChannels)
                {
                    channel.Index = ind;
                    ChannelCollection.Add(channel);
                    ind++;
                }
            }
            if (ScopeChannelsChanged != null)
                ScopeChannelsChanged(this, new EventArgs());
        }

        /// <summary>
        /// Re-raises the event with the original sender, so subscribers can tell which drive
        /// captured data.
        /// </summary>
        void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            if (this.DataCaptured != null)
            {
                this.DataCaptured(sender, e);
            }
        }

        public void RemoveScope(IDriveScope1 driveScope)
        {
            RemoveScope(driveScope.ParentDriveIpAddress);
        }

        public void RemoveScope(ISimpleDriveInfo1 drive)
        {
            RemoveScope(drive.IpAddress);
        }

        /// <summary>
        /// An address with no scope is ignored. Otherwise the three handlers are detached before
        /// the scope is removed and disposed, and the channels are then rebuilt without it.
        /// </summary>
        private void RemoveScope(IPAddress ipAddress)
        {
            if (scopes.ContainsKey(ipAddress.ToString()))
            {
                IDriveScope1 scope = scopes[ipAddress.ToString()];
                scope.DataCaptured -= new EventHandler(DriveScope_DataCaptured);
                scope.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
                scope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
                scopes.Remove(ipAddress.ToString());
                ((IDisposable)scope).Dispose();
                InitializeChannels();

                if (scopes.Count == 0)
                    lastScopeId = 0;
            }
        }

        /// <summary>
        /// Runs once for each scope that stops. Only when no remaining scope is capturing are the
        /// threads aborted and the combined stop event raised.
        /// </summary>
        void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            // Check if any scopes are still capturing
            bool anyScopeCapturing = false;
            foreach (IDriveScope1 scope in scopes.Values)
            {
                if (scope.ScopeCapturing)
                {
                    anyScopeCapturing = true;
                    break;
                }
            }

            if (!anyScopeCapturing)
            {
                KillScopeThreads();
            }
        }

        /// <summary>
        /// ScopeCapturing is set before any thread starts. Each scope's StartCapture runs on its
        /// own thread, so the drives start side by side and the caller does not wait.
        /// </summary>
        public void StartCapture()
        {
            this.ScopeCapturing = true;
            foreach (IDriveScope1 scope in scopes.Values)
            {
                Thread scopeThread = new Thread(this.StartCaptureAsync);
                threads.Add(scopeThread);
                scopeThread.Start(scope);
            }
        }

        private void StartCaptureAsync(object scope)
        {
            (scope as IDriveScope1).StartCapture();        
        }

        /// <summary>
        /// Asks each scope to stop in turn on the calling thread, then aborts the capture threads
        /// and raises ScopeCaptureStopped.
        /// </summary>
        public void StopCapture()
        {
            foreach (IDriveScope1 scope in scopes.Values)
            {
                scope.StopCapture();
            }
            KillScopeThreads();
        }

        /// <summary>
        /// Aborts every recorded thread, empties the list, clears ScopeCapturing and then notifies
        /// listeners.
        /// </summary>
        private void KillScopeThreads()
        {
            foreach (Thread thread in threads)
            {
                thread.Abort();
            }
            threads.Clear();
            this.ScopeCapturing = false;
            if (this.ScopeCaptureStopped != null)
                this.ScopeCaptureStopped(this, new EventArgs());
        }

        /// <summary>
        /// Detaches the DataCaptured and ScopeChannelsChanged handlers and disposes each scope. The
        /// scopes dictionary itself keeps its entries.
        /// </summary>
        public void Dispose()
        {
            foreach (IDriveScope1 scope in scopes.Values)
            {
                scope.DataCaptured -= new EventHandler(DriveScope_DataCaptured);
                scope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
                ((IDisposable)scope).Dispose();
            }
        }

        #endregion
    }

}
