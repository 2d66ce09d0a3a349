/*
 * Collects the drives that answer a network discovery broadcast and keeps track of the one the
 * user has selected. Replies come as events from a shared singleton UDP manager, and each reply
 * becomes a drive entry added to an observable list. Selecting a drive rebuilds a list of its
 * property names and values by reflection, then raises OnDriveSelected. A static count of live
 * browsers decides which Dispose call releases the shared manager, so each browser that is
 * constructed must be disposed exactly once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Threading;
using System.Linq;
using System.Reflection;
using ProjectArchiveSvc;
using HttpProjectArchiveSvc.DctEthernetComms;

namespace HttpProjectArchiveSvc
{
	public class DriveBrowser : IDriveBrowser3, IDriveBrowser2, IDriveBrowser1, IDriveBrowser, IDisposable
	{
	    /// <summary>
	    /// Static, so one lock covers the add path of every browser instance, not just this one.
	    /// </summary>
	    private static readonly object _driveListLocker = new object();

	    /// <summary>
	    /// The browsers that use the shared manager; the last one to be disposed disposes it.
	    /// </summary>
	    private static int browserCount;

		private ThreadSafeObservableCollection<ISimpleDriveInfo> driveList;
		private ISimpleDriveInfo selectedDrive;
		private IDriveParameterService1 parameterSvc;

		private SeldelioUdpClientManager seldelioUdpClientManager;

		public event EventHandler OnDriveSelected;

		public Exception Error
		{
			get;
			private set;
		}

		public ObservableCollection<ISimpleDriveInfo> DriveList
		{
			get
			{
				return driveList;
			}
		}

		/// <summary>
		/// Always null. The subnet choice goes through SubnetToScan and ScanSubNet instead.
		/// </summary>
		public ObservableCollection<IPAddress> SubnetsToScan
		{
			get
			{
				return null;
			}
		}

		public ISimpleDriveInfo SelectedDrive
		{
			get
			{
				return selectedDrive;
			}
			set
			{
				selectedDrive = value;
				// The pairs are rebuilt before the event is raised, so handlers read
				// SelectedDriveAllSettingsKVP for the new drive.
				PopulateSelectedDriveInfoKeyValuePairs ();
				if (OnDriveSelected != null)
				{
					OnDriveSelected (this, new EventArgs ());
				}
			}
		}

		private List<KeyValuePair<string,string>> selectedDriveInfoKeyValuePairs = new List<KeyValuePair<string, string>> ();
		public List<KeyValuePair<string,string>> SelectedDriveAllSettingsKVP
		{
			get
			{
				return selectedDriveInfoKeyValuePairs;
			}
		}

		public bool ScanSubNet
		{
			get;
			set;
		}

		/// <summary>
		/// Forwards to the singleton manager, so setting it on one browser changes it for every
		/// browser.
		/// </summary>
		public string SubnetToScan
		{
			get
			{
				return seldelioUdpClientManager.SubnetToScan;
			}
			set
			{
				seldelioUdpClientManager.SubnetToScan = value;
			}
		}

		public DriveBrowser(IDriveParameterService1 parameterSvc)
		{
			this.parameterSvc = parameterSvc;
			driveList = new ThreadSafeObservableCollection<ISimpleDriveInfo>();
			seldelioUdpClientManager = SeldelioUdpClientManager.Instance;
			// The count goes up before subscribing and is paired with the decrement in Dispose.
			System.Threading.Interlocked.Increment(ref browserCount);
			seldelioUdpClientManager.UdpMessageReceived += new EventHandler<MessageReceivedEventArgs>(SeldelioUdpClientManager_UdpMessageReceived);
		}

		void SeldelioUdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs args)
		{
			// The sender is the client that received the reply. Its local address and mask are
			// stored with the drive entry.
			var client = sender as SeldelioUdpClient;
			IResponseMessage result = args.DeviceUdpReply;
			if(result != null)
			{
			    bool fileBrowserSupported = VerifyFileBrowserSupport(result.FwVersion);
			    var simpleDriveInfo = new SimpleDriveInfo(result, client.LocalIpAddress, client.LocalSubnetMask, fileBrowserSupported);

			    lock (_driveListLocker)
			    {
                    // Contains uses the equality of the entry type, so a drive that answers more
                    // than once is listed once only when its entries compare equal.
                    if (!DriveList.Contains(simpleDriveInfo))
                    {
                        DriveList.Add(simpleDriveInfo);
                    }
                }
			}
		}

		public void FindDrives()
		{
			// The list is cleared before broadcasting, so afterwards it holds only replies to this
			// scan, added as they arrive.
			DriveList.Clear();
			seldelioUdpClientManager.FindDrives(ScanSubNet);            
		}

		public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
			seldelioUdpClientManager.UpdateDriveSettings (updatedSimpleDriveInfo, originalIpAddress, saveToFlash);
            // Waits half a second after sending the settings before rescanning. Any failure during
            // the refresh is swallowed.
            System.Threading.Thread.Sleep(500);
			try
			{
				ForceDriveRefresh(updatedSimpleDriveInfo.MacIdString);
			}
			catch {}
		}

		public void ForceDriveRefresh(string macId)
		{
			try
			{
				FindDrives ();
                // The timer ticks on the dispatcher of the calling thread. After a single 50 ms
                // tick it stops and picks the drive with the given MAC from the replies that have
                // arrived by then. If none matches, SelectedDrive becomes null and OnDriveSelected
                // is still raised.
                var timer = new DispatcherTimer{ Interval = TimeSpan.FromMilliseconds(50)};
                timer.Start();
                timer.Tick += (sender, args) =>
                {
                    timer.Stop();
                    timer = null;
                    SelectedDrive = DriveList.Where(d => ((ISimpleDriveInfo3)d).MacIdString == macId).FirstOrDefault();
                };
			}
			catch {}
		}

		public void WinkDrive(ISimpleDriveInfo drive)
		{
			seldelioUdpClientManager.WinkDrive (drive);
		}

		private void PopulateSelectedDriveInfoKeyValuePairs()
		{
			// With no drive or no MAC, the previous pairs are left as they were.
			if (SelectedDrive !=null && SelectedDrive.MacId != null)
			{
				selectedDriveInfoKeyValuePairs.Clear ();
				foreach( var prop in SelectedDrive.GetType().GetProperties() )
				{
					try
					{
						// Reads each public property of the runtime type. A property whose getter
						// throws or returns null (so that ToString fails) is left out of the list.
						var kvp = new KeyValuePair<string,string> (prop.Name,prop.GetValue(SelectedDrive,null).ToString());                        
						selectedDriveInfoKeyValuePairs.Add (kvp);
					}
					catch{}
				}
			}
		}

		private bool VerifyFileBrowserSupport (string fwVersion)
		{
		    try
		    {
		        // Only the first two dot-separated parts are used. For example, "1.12.3" becomes
		        // 1.12, whose minor part 12 is above 11, so the method returns true, as it does for
		        // any major version above 1. Input that cannot be parsed counts as not supported.
		        var cleanVersion = Version.Parse(fwVersion.Split('.')[0] + "." + fwVersion.Split('.')[1]);
		        if (cleanVersion.Major > 1 || cleanVersion.Minor > 11)
                    return true;
            }
		    catch{}

            return false;
		}

		public void Dispose()
		{
			// Unsubscribes, and disposes the shared singleton manager only when no other browser
			// uses it.
			seldelioUdpClientManager.UdpMessageReceived -= SeldelioUdpClientManager_UdpMessageReceived;
			if (System.Threading.Interlocked.Decrement(ref browserCount) == 0)
				seldelioUdpClientManager.Dispose ();
		}
	}
}
