/*
 * View model for a dialog that scans for drives and lets the user pick one to add. Drive state
 * lives in a drive browser created by the project archive service factory, and most properties
 * pass straight through to it, raising change notifications so bindings refresh. The constructor
 * creates the browser, subscribes to its selection event and starts a scan. The commands rescan,
 * call WinkDrive on the selected drive, or add it; adding raises OnAddDriveScope and then
 * RequestClose. Dispose detaches the handler and has the factory destroy the browser.
 */
using Seldelio.Common.Command;
using ProjectArchiveSvc;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AC30Scope.ViewModel
{
    class DriveScanVM : INotifyPropertyChanged, IDisposable, IRequestCloseViewModel
    {
        ObservableCollection<ISimpleDriveInfo> driveList = new ObservableCollection<ISimpleDriveInfo>();
        ObservableCollection<INetworkAdapter> networkAdapters = new ObservableCollection<INetworkAdapter>();

        /// <summary>
        /// Wraps the browser's own drive list, not the local driveList field, in its default
        /// collection view, sorted by DriveName ascending.
        /// </summary>
        public ICollectionView DriveList
        {
            get
            {
                ICollectionView lst = CollectionViewSource.GetDefaultView(driveBrowser.DriveList);
                lst.SortDescriptions.Add(new SortDescription("DriveName", ListSortDirection.Ascending));
                return lst;
            }
        }

        RelayCommand findDrivesCommand;
        RelayCommand winkDriveCommand;
        RelayCommand addScopeCommand;

        /// <summary>
        /// Derived from SelectedDrive, so the SelectedDrive setter raises a change for this
        /// property too.
        /// </summary>
        public bool DriveNotSelected => SelectedDrive == null;

        public ObservableCollection<INetworkAdapter> NetworkAdapters
        {
            get
            {
                return networkAdapters;
            }
        }

        /// <summary>
        /// Passes through to the browser and raises a change so bound controls refresh after the
        /// browser's value is set.
        /// </summary>
        public bool ScanSubNet
        {
            get
            {
                return driveBrowser.ScanSubNet;
            }
            set
            {
                driveBrowser.ScanSubNet = value;
                OnPropertyChanged("ScanSubNet");
            }
        }

        public string SubNetToScan
        {
            get
            {
                return driveBrowser.SubnetToScan;
            }
            set
            {
                driveBrowser.SubnetToScan = value;
                OnPropertyChanged("SubNetToScan");
            }
        }


        /// <summary>
        /// The browser owns the selection. The setter raises changes for both this property and
        /// DriveNotSelected because the latter depends on it.
        /// </summary>
        public ISimpleDriveInfo SelectedDrive
        {
            get
            {
                return driveBrowser.SelectedDrive;
            }
            set
            {
                driveBrowser.SelectedDrive = value;
                OnPropertyChanged("SelectedDrive");
                OnPropertyChanged("DriveNotSelected");
            }
        }

        IDriveBrowser1 driveBrowser;
        IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;

        public event EventHandler OnAddDriveScope;
        public event RoutedEventHandler RequestClose;

        /// <summary>
        /// The browser must be subscribed before FindDrives runs, so a selection it reports during
        /// the first scan reaches the view.
        /// </summary>
        public DriveScanVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            driveBrowser = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveBrowser() as IDriveBrowser1;
            driveBrowser.OnDriveSelected += DriveBrowser_OnDriveSelected;
            FindDrives();
        }

        /// <summary>
        /// Handles a selection change made inside the browser rather than through the setter, so
        /// the view still learns of it.
        /// </summary>
        private void DriveBrowser_OnDriveSelected(object sender, EventArgs e)
        {
            OnPropertyChanged("SelectedDrive");
        }

        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand FindDrivesCommand
        {
            get
            {
                if (findDrivesCommand == null)
                {
                    findDrivesCommand = new RelayCommand(() =>
                        {
                            FindDrives();
                        },
                        () =>
                        {
                            return CanFindDrives;
                        });
                }
                return findDrivesCommand;
            }
        }

        /// <summary>
        /// Clears the selection before scanning, so the view shows nothing selected and wink or add
        /// stay disabled until a drive from the new scan is picked.
        /// </summary>
        public void FindDrives()
        {
            SelectedDrive = null;
            driveBrowser.FindDrives();
        }

        private bool CanFindDrives
        {
            get
            {
                return true;
            }
        }

        public ICommand WinkDriveCommand
        {
            get
            {
                if (winkDriveCommand == null)
                {
                    winkDriveCommand = new RelayCommand(() =>
                        {
                            WinkDrive();
                        },
                        () =>
                        {
                            return CanWinkDrive;
                        });
                }
                return winkDriveCommand;
            }
        }

        public void WinkDrive()
        {
            driveBrowser.WinkDrive(SelectedDrive);
        }

        /// <summary>
        /// Winking needs a target, so the command is disabled with no selection.
        /// </summary>
        private bool CanWinkDrive
        {
            get
            {
                return SelectedDrive != null;
            }
        }

        public ICommand AddScopeCommand
        {
            get
            {
                if (addScopeCommand == null)
                {
                    addScopeCommand = new RelayCommand(() =>
                    {
                        AddScope();
                    },
                    () =>
                    {
                        return CanAddScope;
                    });
                }
                return addScopeCommand;
            }
        }

        /// <summary>
        /// Listeners are notified before the close request, so they can still read SelectedDrive
        /// from this view model before the dialog closes.
        /// </summary>
        public void AddScope()
        {
            OnAddDriveScope?.Invoke(this, new EventArgs());
            RequestClose?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Like CanWinkDrive, this requires a selected drive, but it reads the browser directly and
        /// returns false when there is no browser.
        /// </summary>
        private bool CanAddScope
        {
            get
            {
                if (driveBrowser == null)
                {
                    return false;
                }
                return driveBrowser.SelectedDrive != null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The handler is removed before the factory destroys the browser, so this view model
        /// receives no further selection callbacks. The factory is cast to
        /// IProjectArchiveSvcFactory3 to reach DestroyDriveBrowser.
        /// </summary>
        public void Dispose()
        {
            if (driveBrowser != null)
            {
                driveBrowser.OnDriveSelected -= DriveBrowser_OnDriveSelected;
                ((IProjectArchiveSvcFactory3)projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory).DestroyDriveBrowser();
            }
        }
    }
}
