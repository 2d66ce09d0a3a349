/*
 * Keeps named scope channel setups in one XML file under the user's local application data folder,
 * and saves or loads recorded scope traces through file dialogs. For setups, the file is the
 * shared state: saving and deleting each re-read it, change the deserialized collection and
 * rewrite the whole file. The in-memory list is refreshed by reading and by deleting, but not by
 * saving a new setup. The two SaveScopeData overloads write the channels plus one x/y series per
 * channel, and ReadScopeDataFromFile rebuilds them. The constructor must run first so the folder
 * exists and the setup path is complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace HttpProjectArchiveSvc
{
    public class SaveScopeManager : ProjectArchiveSvc.ISaveScopeDataManager1, ProjectArchiveSvc.ISaveScopeDataManager
    {
        private List<ProjectArchiveSvc.ISaveChannelSetup> savedChannelSetups;
        public IEnumerable<ProjectArchiveSvc.ISaveChannelSetup> SavedChannelSetups { get { return savedChannelSetups; } }
        /// <summary>
        /// ReadChannelSetupFromFile sets this to the first setup read; deleting removes every setup
        /// whose Id matches it.
        /// </summary>
        public ProjectArchiveSvc.ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        /// <summary>
        /// The folder path ends in a backslash, so the constructor can join the file name to it by
        /// plain concatenation.
        /// </summary>
        private string applDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AC30Scope\\";
        private string setupFileName = "ScopeChannelSetups.xml";
        /// <summary>
        /// The dialog filter is made of description|pattern pairs, and the first pair is the
        /// default shown.
        /// </summary>
        private string scopeFileFilter = "AC30 Scope (*.ac30scope.xml) |*.ac30scope.xml| All Files (*.*)|*.*";
        /// <summary>
        /// The dialog adds this extension when the user types a name without one.
        /// </summary>
        private string scopeFileExtension = "ac30scope.xml";

        public SaveScopeManager() 
        {
            if (!Directory.Exists(applDataFolder))
            {
                Directory.CreateDirectory(applDataFolder);
            }
            // This turns the bare name into a full path once, and every later open and write uses
            // the full path.
            setupFileName = applDataFolder + setupFileName;
       }

        public void ReadChannelSetupFromFile()
        {
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(SavedChannelSetupCollection));
                SavedChannelSetupCollection col;
                // A missing or unreadable file is swallowed by the empty catch, so the previous
                // list and selection stay as they were. Until the first successful read,
                // savedChannelSetups stays null. The file is closed whether or not it reads.
                using (FileStream fs = new FileStream(setupFileName, FileMode.Open))
                    col = (SavedChannelSetupCollection)x.Deserialize(fs);

                savedChannelSetups = col.ScopeChannelSetups.Cast<ProjectArchiveSvc.ISaveChannelSetup>().ToList();
                // A file with no setups leaves the selection null.
                SelectedSavedChannelSetup = savedChannelSetups.Count > 0 ? savedChannelSetups[0] : null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Nothing is deleted when no setup is selected.
        /// </summary>
        public void DeleteSelectedChannelSetup()
        {
            if (SelectedSavedChannelSetup != null)
            {
                List<SavedChannelSetup> itemsToKeep = new List<SavedChannelSetup>();
                foreach (ProjectArchiveSvc.ISaveChannelSetup c in SavedChannelSetups)
                {
                    if (c.Id != SelectedSavedChannelSetup.Id)
                        itemsToKeep.Add(c as SavedChannelSetup);
                }

                SavedChannelSetupCollection col = null;
                try
                {
                    XmlSerializer x = new XmlSerializer(typeof(SavedChannelSetupCollection));
                    using (FileStream fs = new FileStream(setupFileName, FileMode.Open))
                        col = (SavedChannelSetupCollection)x.Deserialize(fs);
                }
                catch
                {
                }
                // The selected setup is taken out of the file's contents, so setups added to the
                // file since the last read are kept; the in-memory list stands in for a file that
                // cannot be read.
                if (col == null)
                    col = new SavedChannelSetupCollection() { ScopeChannelSetups = itemsToKeep };
                else
                    col.ScopeChannelSetups.RemoveAll(c => c.Id == SelectedSavedChannelSetup.Id);
                // The in-memory list is taken from the collection about to be written, so the list
                // and the file agree.
                savedChannelSetups = col.ScopeChannelSetups.Cast<ProjectArchiveSvc.ISaveChannelSetup>().ToList();

                XmlSerializer x1 = new XmlSerializer(typeof(SavedChannelSetupCollection));
                // StreamWriter creates the file or truncates it, so the whole collection is
                // written again.
                StreamWriter wri = new StreamWriter(setupFileName);
                x1.Serialize(wri, col);
                wri.Close();

            }

        }
        /// <summary>
        /// Each call appends a new setup with a fresh Guid, so two setups may share a name while
        /// their Ids differ. Call ReadChannelSetupFromFile afterwards to see the new setup in
        /// SavedChannelSetups.
        /// </summary>
        public void SaveChannelSetupToFile(IEnumerable<ProjectArchiveSvc.IScopeChannel> channels, string channelCollectionName)
        {
            SavedChannelSetupCollection col = null;
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(SavedChannelSetupCollection));
                using (FileStream fs = new FileStream(setupFileName, FileMode.Open))
                    col = (SavedChannelSetupCollection)x.Deserialize(fs);
            }
            catch
            {
            }
            if (col == null)
                col = new SavedChannelSetupCollection();
            
            SavedChannelSetup newCol = new SavedChannelSetup();
            newCol.Name = channelCollectionName;
            newCol.Id = Guid.NewGuid();
            // ToList forces Cast, so a channel that is not a ScopeChannel throws
            // InvalidCastException here, before the file is touched.
            newCol.ScopeChannels = channels.Cast<ScopeChannel>().ToList();
            col.ScopeChannelSetups.Add(newCol);

            XmlSerializer x1 = new XmlSerializer(typeof(SavedChannelSetupCollection));
            StreamWriter wri = new StreamWriter(setupFileName);
            x1.Serialize(wri, col);
            wri.Close();
        }

        /// <summary>
        /// Each inner sequence is one channel's trace. Only an explicit OK from the dialog (true)
        /// continues; cancel gives false or null and nothing is written.
        /// </summary>
        public void SaveScopeData(IEnumerable<IEnumerable<ProjectArchiveSvc.IChartDataObject>> scopeDataAllChannels, IEnumerable<ProjectArchiveSvc.IScopeChannel> scopeChannels)
        {
            Microsoft.Win32.SaveFileDialog fDlg = new Microsoft.Win32.SaveFileDialog();
            fDlg.Filter = scopeFileFilter;
            fDlg.DefaultExt = scopeFileExtension;
            bool? result = fDlg.ShowDialog();
            if (result == true)
            {
                string fileName = fDlg.FileName;
                ScopeDataSaveObjectList saveObj = new ScopeDataSaveObjectList();
                // The channels are stored first, then one data object per trace in the order
                // given.
                saveObj.AddChannelSetup(scopeChannels);
                foreach (IEnumerable<ProjectArchiveSvc.IChartDataObject> scopeData in scopeDataAllChannels)
                {
                    ScopeDataSaveObject o = new ScopeDataSaveObject();
                    foreach (ProjectArchiveSvc.IChartDataObject chartData in scopeData)
                    {
                        // Time is stored as TimeSpan ticks of 100 ns, so 1.5 ms is stored as
                        // 15000.
                        o.xValues.Add(chartData.TimeStamp.Ticks);
                        o.yValues.Add(chartData.Value);
                    }
                    saveObj.Add(o);
                }

                XmlSerializer x = new XmlSerializer(typeof(ScopeDataSaveObjectList));
                StreamWriter wri = new StreamWriter(fileName);
                x.Serialize(wri, saveObj);
                wri.Close();
            }
        }

        /// <summary>
        /// The loop runs once per channel and picks the list at the same index from xValues and
        /// yValues. If either has fewer lists than there are channels, ElementAt throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SaveScopeData(IEnumerable<IList> xValues, IEnumerable<IList> yValues, IEnumerable<ProjectArchiveSvc.IScopeChannel> scopeChannels)
        {
            Microsoft.Win32.SaveFileDialog fDlg = new Microsoft.Win32.SaveFileDialog();
            fDlg.Filter = scopeFileFilter;
            fDlg.DefaultExt = scopeFileExtension;
            bool? result = fDlg.ShowDialog();
            if (result == true)
            {
                string fileName = fDlg.FileName;
                ScopeDataSaveObjectList saveObj = new ScopeDataSaveObjectList();
                saveObj.AddChannelSetup(scopeChannels);

                int cnt = 0;
                
                foreach (ProjectArchiveSvc.IScopeChannel channel in scopeChannels)
                {
                    ScopeDataSaveObject o = new ScopeDataSaveObject();
                    // Cast unboxes, so each x element must be a boxed TimeSpan; any other type
                    // throws InvalidCastException.
                    o.xValues = xValues.ElementAt(cnt).Cast<TimeSpan>().Select<TimeSpan, long>(t => t.Ticks).ToList<long>(); 
                    // Elements must be boxed doubles. Narrowing to float loses precision, so 0.1
                    // is stored as about 0.100000001.
                    o.yValues = yValues.ElementAt(cnt).Cast<double>().Select<double, float?>(t => (float)t).ToList<float?>();

                    saveObj.Add(o);
                    cnt++;
                }

                XmlSerializer x = new XmlSerializer(typeof(ScopeDataSaveObjectList));
                StreamWriter wri = new StreamWriter(fileName);
                x.Serialize(wri, saveObj);
                wri.Close();
            }
        }

        /// <summary>
        /// If the dialog is cancelled, or the file cannot be read in full, this returns no channels
        /// and empty data. The output file name is still set once a file was chosen.
        /// </summary>
        public IEnumerable<ProjectArchiveSvc.IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<ProjectArchiveSvc.IChartDataObject>> scopeDataAllChannels, out string scopeDataFileName)
        {
            scopeDataFileName = string.Empty;
            List<ProjectArchiveSvc.IScopeChannel2> scopeChannels = new List<ProjectArchiveSvc.IScopeChannel2>();
            List<List<ProjectArchiveSvc.IChartDataObject>> allChannels = new List<List<ProjectArchiveSvc.IChartDataObject>>();
            // The out parameter refers to the same list that is filled below, so both the added
            // channels and the clearing in the catch show through it.
            scopeDataAllChannels = allChannels;

            Microsoft.Win32.OpenFileDialog fDlg = new Microsoft.Win32.OpenFileDialog();
            fDlg.Filter = scopeFileFilter;
            fDlg.DefaultExt = scopeFileExtension;
            bool? result = fDlg.ShowDialog();
            if (result == true)
            {
                scopeDataFileName = fDlg.FileName;
                XmlSerializer x = new XmlSerializer(typeof(ScopeDataSaveObjectList));
                // The file is opened outside the try, so a file that cannot be opened throws to
                // the caller rather than returning empty results.
                FileStream fs = new FileStream(scopeDataFileName, FileMode.Open);
                try
                {
                    ScopeDataSaveObjectList saveObj = (ScopeDataSaveObjectList)x.Deserialize(fs);
                    // The stream is closed once the XML is parsed, before the lists are built.
                    fs.Close();
                    scopeChannels = saveObj.ScopeChannels.Cast<ProjectArchiveSvc.IScopeChannel2>().ToList();

                    foreach (ScopeDataSaveObject o in saveObj.ScopeDataList)
                    {
                        List<ProjectArchiveSvc.IChartDataObject> scopeData = new List<ProjectArchiveSvc.IChartDataObject>();
                        // xValues drives the loop, so a shorter yValues throws
                        // ArgumentOutOfRangeException, which the catch turns into no data.
                        for (int i = 0; i < o.xValues.Count; i++)
                        {
                            ProjectArchiveSvc.IChartDataObject chartData = new ChartDataObject();
                            // The stored ticks become a TimeSpan again, so 15000 gives 1.5 ms.
                            chartData.TimeStamp = new TimeSpan(o.xValues[i]);
                            chartData.Value = o.yValues[i];
                            scopeData.Add(chartData);
                        }
                        allChannels.Add(scopeData);
                    }
                }
                catch
                {
                    fs.Close();
                    // Both lists are cleared so the caller never receives a partly built result.
                    scopeChannels.Clear();
                    allChannels.Clear();
                }
            }
            return scopeChannels;
        }
    }
}
