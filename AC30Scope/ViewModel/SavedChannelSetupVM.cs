/*
 * Lists saved channel setups, keeps the current selection in the manager and deletes the selected
 * setup. The constructor reads the setups from file first, so the view built on first access
 * already holds them. After a delete, the cached view is dropped and a change is raised, so the
 * next read builds a fresh view over the manager's current list.
 */
using System;
using System.ComponentModel;
using Seldelio.Common.Command;
using System.Windows.Input;
using System.Windows.Data;
using ProjectArchiveSvc;

namespace AC30Scope.ViewModel
{
    class SavedChannelSetupVM:INotifyPropertyChanged,IDisposable
    {
        #region ICommand
        RelayCommand deleteChannelSetupCommand;
        #endregion
        ISaveScopeDataManager saveScopeDataManager;
        ICollectionView savedChannelSetups;
        
        public SavedChannelSetupVM(ISaveScopeDataManager saveScopeDataManager) 
        {
            this.saveScopeDataManager = saveScopeDataManager;
            this.saveScopeDataManager.ReadChannelSetupFromFile();
        }
        
        public ICollectionView SavedChannelSetups
        {
            get
            {
                // Built on first access and cached until a delete clears it.
                if(savedChannelSetups == null)
                    savedChannelSetups = new CollectionViewSource { Source = saveScopeDataManager.SavedChannelSetups }.View;
                return savedChannelSetups;
            }
        }

        public ISaveChannelSetup SelectedSavedChannelSetup
        {
            // The selection lives in the manager, not here, so DeleteSelectedChannelSetup acts on
            // whatever this property last set.
            get
            {
                return saveScopeDataManager.SelectedSavedChannelSetup;
            }
            set
            {
                saveScopeDataManager.SelectedSavedChannelSetup = value;
                OnPropertyChanged("SelectedSavedChannelSetup");
            }
        }

        public ICommand DeleteChannelSetupCommand
        {
            get
            {
                if (deleteChannelSetupCommand == null)
                {
                    deleteChannelSetupCommand = new RelayCommand(() => this.DeleteChannelSetup(), () => this.CanDeleteChannelSetup);
                }
                return deleteChannelSetupCommand;
            }
        }

        public void DeleteChannelSetup()
        {
            this.saveScopeDataManager.DeleteSelectedChannelSetup();
            // Clearing the cache makes the getter rebuild the view on the next read after the
            // change notification.
            savedChannelSetups = null;
            OnPropertyChanged("SavedChannelSetups");
        }

        public bool CanDeleteChannelSetup
        {
            get
            {
                return true;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        { }
        #endregion
    }
}
