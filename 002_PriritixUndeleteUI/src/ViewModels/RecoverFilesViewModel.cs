/*
 * Runs the recovery-bin home screen, which lists deleted files either for a folder picked in a
 * volume and network-share tree or for the results of a filter search. The constructor connects
 * asynchronous request managers from UndeleteManager to handler methods. Each handler moves to the
 * UI thread, checks the response error code, then updates the tree or shows an error dialog.
 * Folder restores and deletions remember the node they concern in a field, so the matching handler
 * can act on it when the answer arrives. Switching between the two listing modes cancels the
 * running search and swaps two result lists, so each mode keeps its own results.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Utils;
    using Priritix.Undelete.UI.Views;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using global::Undelete.API;
    
    /// <summary>
    /// Exported through MEF under IHome, so the container supplies this screen wherever that
    /// contract is imported.
    /// </summary>
    [Export(typeof(IHome))]
    public sealed class RecoverFilesViewModel : DeletedFilesScreenViewModelBase<FilterInfo, RestoreFileOutput>, IHome
    {
        /// <summary>
        /// Seconds between automatic re-requests of the recovery-bin volume and network-share
        /// lists; used as the refresh timer's interval in the constructor.
        /// </summary>
        private const int VOLUME_REFRESH_SECONDS = 10;


        /// <summary>
        /// Tree of volumes, shares and folders; its FolderSelected event drives directory-mode
        /// listing, and it also supplies the share list for the filter dialog.
        /// </summary>
        private readonly RecoveryBinDirSelectionViewModel _treeViewModel;
        /// <summary>
        /// Display name of the folder last selected in the tree, shown on the right of the status
        /// line in directory mode.
        /// </summary>
        private string _currentFolder = string.Empty;
        /// <summary>
        /// True while listing by tree folder, false while showing filter results; it is changed
        /// through IsSearchingByDirectory so that search cancellation and the list swap happen
        /// together.
        /// </summary>
        private bool _isSearchingByDirectory = true;
        /// <summary>
        /// Filter from the last accepted filter dialog; its text fills the right side of the status
        /// line in filter mode.
        /// </summary>
        private FilterInfo _lastFilter;

        /// <summary>
        /// Results of whichever mode is not on screen; SwapDeletedFilesLists exchanges it with the
        /// base class's _deletedFiles each time the mode changes.
        /// </summary>
        private RangeObservableCollection<DeletedFileViewModel> _secondaryDeletedFilesList =
            new RangeObservableCollection<DeletedFileViewModel>();
        

        /// <summary>
        /// Runs file deletions from the recovery bin; while it is deleting, IsIdleAux reports the
        /// screen as busy.
        /// </summary>
        private readonly DeleteFilesQueue _deleteFilesQueue;
        /// <summary>
        /// Lets Activate skip the status update on the first activation only.
        /// </summary>
        private bool _isFirstTime = true;

        /// <summary>
        /// Mirrors whether the refresh timer is running, so HandleNewVolumeData starts it only when
        /// it is stopped.
        /// </summary>
        private bool _isRefreshRunning;
        private readonly DispatcherTimer _timerRefreshVolumes;

        /// <summary>
        /// Kept to read the Output of the volume and share requests and to check
        /// IsRequestInProgress before each timer refresh.
        /// </summary>
        private readonly RequestRecoveryBinVolumes _requestVolumes;
        private readonly RequestRecoveryBinNetworkShares _requestNetworkShares;

        /// <summary>
        /// Node whose restore request is pending; HandleRestoreFolder removes it from the tree on
        /// success. Starting another restore before the answer arrives replaces it.
        /// </summary>
        private DirectorySelectionNodeViewModel _folderBeingRestored;
        /// <summary>
        /// Node whose deletion request is pending; HandleDeleteDirectory removes it from the tree
        /// on success. Starting another deletion before the answer arrives replaces it.
        /// </summary>
        private DirectorySelectionNodeViewModel _folderBeingDeleted;
        /// <summary>
        /// Last tree node selected; null until a folder is chosen, which IsNetworkShareSelected
        /// treats as no share selected.
        /// </summary>
        private DirectorySelectionNodeViewModel _folderSelected;

        /// <summary>
        /// The base class receives the deleted-files request manager from the UndeleteManager
        /// singleton. All response handlers are subscribed here, and the refresh timer is created
        /// stopped; only HandleNewVolumeData starts it.
        /// </summary>
        public RecoverFilesViewModel()
            : base(UndeleteManager.GetInstance().RequestDeletedFilesConcurrentlyManager)
        {
            _treeViewModel = new RecoveryBinDirSelectionViewModel(this);
            _treeViewModel.FolderSelected += OnFolderSelected;

            // The restore queue is a base-class field and processes restores in batches of
            // RESTORE_QUEUE_BATCH_SIZE.
            _restoreFilesQueue = new RestoreFilesQueue(this, AppConstants.RESTORE_QUEUE_BATCH_SIZE);
            this.IsRestoreToOriginalLocationVisible = true;
           
            ChildScreen = new RecoverFilesChildViewModel(this);

            _requestVolumes = UndeleteManager.GetInstance().RequestRecoveryBinVolumesManager;
            _requestNetworkShares = UndeleteManager.GetInstance().RequestRecoveryBinNetworkSharesManager;

            _requestVolumes.OnUpdatedData += HandleNewVolumeData;
            _requestNetworkShares.OnUpdatedData += HandleNewNetworkShareData;

            _undeleteManager.RequestDeleteDirectoryFromRecoveryBinManager.OnUpdatedData += HandleDeleteDirectory;
            _undeleteManager.RequestCreateNewNetworkShareManager.OnUpdatedData += HandleNetworkShareCreated;
            _undeleteManager.RequestDisconnectNetworkShareManager.OnUpdatedData += HandleDisconnectShare;
            _undeleteManager.RequestReconnectToNetworkShareManager.OnUpdatedData += HandleReconnectShare;
          
            _timerRefreshVolumes = new DispatcherTimer {Interval = new TimeSpan(0, 0, VOLUME_REFRESH_SECONDS)};
            _timerRefreshVolumes.Tick += VolumeRefreshTick;

            _deleteFilesQueue = new DeleteFilesQueue(this, null);
            // Each file the queue reports as deleted is removed from the shown list.
            _deleteFilesQueue.FileDeleted += RemoveItemFromDeletedFiles;

            _undeleteManager.RequestRestoreDirectoryManager.OnUpdatedData += HandleRestoreFolder;
        }

        public override bool IsNetworkShareSelected()
        {
            if(_folderSelected == null)
            {
                return false;
            }

            return _folderSelected.IsRemoteShare;
        }

        /// <summary>
        /// In filter mode every input maps to the empty key. In directory mode the key is the
        /// searched folder, for example C:\Docs for a filter whose ParentDirectory is C:\Docs.
        /// </summary>
        public override string GetKeyFromInput(FilterInfo input)
        {
            if (!IsSearchingByDirectory)
            {
                return string.Empty;
            }

            return input.ParentDirectory;
        }

        private void StartRefreshTimer()
        {
            _isRefreshRunning = true;
            _timerRefreshVolumes.Start();
        }

        private void StopRefreshTimer()
        {
            _isRefreshRunning = false;
            _timerRefreshVolumes.Stop();
        }

        /// <summary>
        /// Re-entering the screen in filter mode reopens the filter dialog. A pending request to
        /// connect a share is used once, because the flag is cleared before the dialog opens.
        /// </summary>
        public override void AfterActivate()
        {
            if (!IsSearchingByDirectory)
            {
                ShowFilterDialog();
            }

            if (ShowConnectToNetworkShareOnActivate)
            {
                ShowConnectToNetworkShareOnActivate = false;
                ShowConnectToNetworkShare();
            }
        }

        /// <summary>
        /// Shows the connect dialog modally. If the user confirms, the screen switches to directory
        /// mode, which cancels any filter search, and asks for the share to be created on the
        /// configured computer; HandleNetworkShareCreated adds it to the tree later.
        /// </summary>
        public void ShowConnectToNetworkShare()
        {
            IWindowManager windowManager = Container.Get<IWindowManager>();

            ConnectToNetworkShareViewModel dialog = (ConnectToNetworkShareViewModel)Container.Get<IConnectToNetworkShare>();
            dialog.PrepareToBeShown();

            windowManager.ShowDialog(dialog);

            if (dialog.DoConnect)
            {
                IsSearchingByDirectory = true;

                CreateNewRemoteShareParam param =
                    new CreateNewRemoteShareParam(dialog.DisplayAs, dialog.Password, dialog.NetworkPath, dialog.UserName);
                _undeleteManager.RequestCreateNewNetworkShareManager.PerformRequest(param, _settingsManager.ComputerName);
            }
        }

        /// <summary>
        /// Set by callers so the next AfterActivate opens the connect dialog; AfterActivate clears
        /// it so the dialog opens once.
        /// </summary>
        public bool ShowConnectToNetworkShareOnActivate { get; set; }

        /// <summary>
        /// Raised on the UI thread after ShowFilterDialog has started a filter search.
        /// </summary>
        public event Action FilterStarted;
        
        /// <summary>
        /// On success the tree receives the new volume list. The timer is started here if it is not
        /// running, even after an error, so that later volume additions or removals are still
        /// picked up.
        /// </summary>
        private void HandleNewVolumeData(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
                {
                    if (e.ErrorCode == 0)
                    {
                        _treeViewModel.UpdateVolumes(_requestVolumes.Output);
                    }

                    if (!_isRefreshRunning)
                    {
                        // Check to see if new volumes were created/removed
                        StartRefreshTimer();
                    }
                });
        }

        /// <summary>
        /// A successful restore removes the remembered folder from the recovery-bin tree; on
        /// failure the node stays and an error dialog is shown.
        /// </summary>
        private void HandleRestoreFolder(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(
                () =>
                {
                    if (e.ErrorCode == 0)
                    {
                        RemoveFolderFromTreeView(_folderBeingRestored);
                    }
                    else
                    {
                        MessageDialog.ShowDialog(MessageDialog.DefaultTitle, Strings.RecoverFiles_CannotRestoreFolder,
                                                 null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null,
                                                 false);
                    }
                });
        }

        /// <summary>
        /// Reconnection counts only when the request reported no error and the returned share says
        /// it is connected; both other outcomes show the same failure dialog.
        /// </summary>
        private void HandleReconnectShare(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(
                () =>
                    {
                        if (e.ErrorCode == 0)
                        {
                            FileSystemItem newShare;
                            // Output is copied out under the manager's Lock before it is used.
                            lock (_undeleteManager.RequestReconnectToNetworkShareManager.Lock)
                            {
                                newShare = _undeleteManager.RequestReconnectToNetworkShareManager.Output;
                            }

                            if (newShare.IsConnected)
                            {
                                _treeViewModel.OnReconnectNetworkShare(newShare);
                            }
                            else
                            {
                                MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.ReconnectToNetworkShare_ReconnectionFailed), null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
                            }
                        }
                        else
                        {
                            MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.ReconnectToNetworkShare_ReconnectionFailed), null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
                        }
                    });
        }

        /// <summary>
        /// The share and computer names come from the disconnect manager's record of its last
        /// request. DisconnectShare has already removed the node from the tree before this answer
        /// arrives.
        /// </summary>
        private void HandleDisconnectShare(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(
                () =>
                {
                    if (e.ErrorCode == 0)
                    {
                        string computerName   = _undeleteManager.RequestDisconnectNetworkShareManager.RequestedComputerName;
                        string shareName      = _undeleteManager.RequestDisconnectNetworkShareManager.RequestedShareName;
                        _treeViewModel.OnDisconnectShare(computerName, shareName);
                    }
                    else
                    {
                        MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.ConnectToNetworkShare_DisconnectionFailed), null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
                    }
                });
        }

        /// <summary>
        /// A success with no remembered node does nothing; otherwise the remembered node is removed
        /// from the tree.
        /// </summary>
        private void HandleDeleteDirectory(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
            {
                if (e.ErrorCode == 0)
                {
                    if (_folderBeingDeleted == null)
                    {
                        return;
                    }

                    RemoveFolderFromTreeView(_folderBeingDeleted);
                }
                else
                {
                    MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.RecoveryBin_UnableToDeleteDirectory), null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
                }
            });
        }

        /// <summary>
        /// Copies the created share from the create manager's Output under its Lock and adds it to
        /// the tree; on failure the connection-failed dialog is shown.
        /// </summary>
        private void HandleNetworkShareCreated(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
            {
                if (e.ErrorCode == 0)
                {
                    FileSystemItem newShare;
                    lock (_undeleteManager.RequestCreateNewNetworkShareManager.Lock)
                    {
                        newShare = _undeleteManager.RequestCreateNewNetworkShareManager.Output;
                    }
                    _treeViewModel.OnCreateNetworkShare(newShare);


                }
                else
                {
                    MessageDialog.ShowDialog(MessageDialog.DefaultTitle, string.Format(Strings.ConnectToNetworkShare_ConnectionFailed), null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
                }


            });
        }

        /// <summary>
        /// Failed responses are ignored without a message. When the refreshed list contains a new
        /// share, the filter dialog's search-location list is refilled so that share can be
        /// searched.
        /// </summary>
        private void HandleNewNetworkShareData(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
                {
                    if(e.ErrorCode != 0)
                    {
                        return;
                    }

                    bool isNewShare = _treeViewModel.UpdateNetworkShares(_requestNetworkShares.Output);
                    if(isNewShare)
                    {
                        
                        FilterViewModel filterDialog = (FilterViewModel)Container.Get<IFilter>();
                        filterDialog.PopulateSearchLocationList(CurrentNetworkShares);
                    }
                });
        }

        /// <summary>
        /// Skips the tick while either list request is still in flight, so a tick does not add a
        /// request on top of one still running; otherwise both lists are requested again through
        /// PrepareToBeShown.
        /// </summary>
        private void VolumeRefreshTick(object sender, EventArgs args)
        {
            if (!_requestVolumes.IsRequestInProgress && !_requestNetworkShares.IsRequestInProgress)
            {
                PrepareToBeShown();
            }
        }

        /// <summary>
        /// Setting the current value does nothing. A real change cancels the search, clears the
        /// processing flag, swaps in the other mode's result list, then refreshes the status line
        /// and bindings.
        /// </summary>
        public bool IsSearchingByDirectory
        {
            get { return _isSearchingByDirectory; }
            set
            {
                if (_isSearchingByDirectory == value)
                {
                    return;
                }
                
                CancelSearchOperation();
                _isSearchingByDirectory = value;
                this.IsProcessingSearch = false;
                SwapDeletedFilesLists();
                UpdateStatus();
                NotifyAllPropertiesChange();
            }
        }
        
        /// <summary>
        /// The status line is refreshed only when the screen is activated again; bindings are
        /// notified on every activation.
        /// </summary>
        public override void Activate()
        {
            if (!_isFirstTime)
            {
                UpdateStatus();
            }

            _isFirstTime = false;

            NotifyAllPropertiesChange();
        }

        public Visibility IsExpanderToggleVisible
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// Copies the visible list into a new collection, shows the hidden list, and keeps the copy
        /// as the hidden one. With folder results A and filter results B, one swap shows B and
        /// keeps A; a second swap shows A again.
        /// </summary>
        private void SwapDeletedFilesLists()
        {
            var newList = new RangeObservableCollection<DeletedFileViewModel>();

            newList.AddRange(_deletedFiles);

            _deletedFiles = _secondaryDeletedFilesList;
            _secondaryDeletedFilesList = newList;
        }

        /// <summary>
        /// Each folder pick clears the shown files, then records the node, so
        /// IsNetworkShareSelected and the status line reflect the new folder.
        /// </summary>
        private void OnFolderSelected(DirectorySelectionNodeViewModel model)
        {
            ClearDeletedFiles();
            _currentFolder = model.DisplayName;
            _folderSelected = model;

            NotifyAllPropertiesChange();
            UpdateStatus();
        }

        /// <summary>
        /// After the target computer changes, the old tree is emptied and both lists are requested
        /// again.
        /// </summary>
        public override void HandleChangedComputer()
        {
            _treeViewModel.Clear();
            PrepareToBeShown();
        }

        
        /// <summary>
        /// Requests volumes unless the edition is Client, and network shares only when the managed
        /// computer is the local one. The answers go to HandleNewVolumeData and
        /// HandleNewNetworkShareData, and the timer calls this method again on each refresh.
        /// </summary>
        public void PrepareToBeShown()
        {
            if (_undeleteManager.ProductData.UndeleteEdition != UndeleteEdition.Client)
            {
                _undeleteManager.RequestRecoveryBinVolumesManager.PerformRequest("");
            }

            if (_undeleteManager.RemoteControlManager.IsCurrentComputerLocal())
            {
                _undeleteManager.RequestRecoveryBinNetworkSharesManager.PerformRequest("");
            }

        }

        /// <summary>
        /// Before the dialog is shown, its location list is filled with the tree's current shares.
        /// On accept the screen first switches to filter mode, which cancels any directory search
        /// and swaps lists, then searches with the accepted filter and raises FilterStarted.
        /// </summary>
        public void ShowFilterDialog()
        {
            IWindowManager windowManager = Container.Get<IWindowManager>();

            FilterViewModel filterDialog = (FilterViewModel)Container.Get<IFilter>();
            filterDialog.PrepareToBeShown(_undeleteManager.ProductData.IsClient);

            var networkShares = _treeViewModel.NetworkShares;
            filterDialog.PopulateSearchLocationList(networkShares);
            
            windowManager.ShowDialog(filterDialog);

            if (filterDialog.ShouldDoSearch)
            {
                IsSearchingByDirectory = false;
                _lastFilter = filterDialog.Filter;

                StartDeletedFileSearch(_lastFilter);

                Execute.OnUIThread(FilterStarted);
            }
        }

        /// <summary>
        /// Status and the processing flag are updated at the start and end of each search;
        /// IsFilterButtonVisible hides the filter button while the flag is set.
        /// </summary>
        public override void OnStartDeletedFileSearch()
        {
            UpdateStatus();
            this.IsProcessingSearch = true;
        }

        public override void OnDeletedFileSearchComplete()
        {
            UpdateStatus();
            this.IsProcessingSearch = false;
        }

        /// <summary>
        /// Left text is the file count, or the limit message once the count reaches
        /// MAXIMUM_DELETED_FILES_COUNT. Right text is the folder label plus the current folder in
        /// directory mode, otherwise the filter's text, or null when there is no filter or its text
        /// is empty. Nothing is written while the screen is inactive.
        /// </summary>
        public override void UpdateStatus()
        {
            if (!this.IsActive)
            {
                return;
            }

            string left = NumberOfDeletedFiles >= AppConstants.MAXIMUM_DELETED_FILES_COUNT ?
                                      string.Format(Strings.StatusLine_LimitMessage, AppConstants.MAXIMUM_DELETED_FILES_COUNT) :
                                      string.Format(Strings.Status_Files, NumberOfDeletedFiles);

            string right = IsSearchingByDirectory
                               ? Strings.StatusLine_Folder + " " + _currentFolder
                               : _lastFilter != null && _lastFilter.ToString().Length > 0
                                     ? _lastFilter.ToString()
                                        : null;

            SetStatusLine(left, right);
        }

        public DirectorySelectionViewModel DirectorySelection
        {
            get { return _treeViewModel; }
        }

        /// <summary>
        /// True only when exactly one file is selected and it has at least one stored version.
        /// </summary>
        public bool DoesSelectedFileHaveVersions
        {
            get { return IsSingleFileSelected && DeletedFile.NumVersions > 0; }
        }

        /// <summary>
        /// Requires at least one selected file and an idle screen.
        /// </summary>
        public bool ShouldShowDeleteFileMenuItem
        {
            get { return AreOneOrMoreFilesSelected && IsIdle; }
        }

        /// <summary>
        /// Opens the versions dialog for the currently selected deleted file.
        /// </summary>
        public void ViewDeletedFileVersions()
        {
            IWindowManager windowManager = Container.Get<IWindowManager>();
            FileVersionsViewModel versions = (FileVersionsViewModel)Container.Get<IFileVersions>();

            versions.DeletedFile = this.DeletedFile;
            versions.PrepareToBeShown();

            windowManager.ShowDialog(versions);
        }

        /// <summary>
        /// Deletion has up to two confirmations: a prompt controlled by a setting, then a count
        /// warning once the selection reaches MIN_NUMBER_OF_FILES_FOR_WARNING. Cancelling either
        /// returns before the queue is used. The queue receives the source tag from
        /// GetRestoreOrDeleteSource together with the files.
        /// </summary>
        public void DeleteFromRecoveryBin()
        {

            if (_settingsManager.GlobalSettings.ConfirmDeletionsFromRecoveryBin)
            {
                if (MessageDialogResult.Cancel == MessageDialog.ShowDialog(
                    Strings.MessageDialog_Heading_Confirm_Deletion,
                    Strings.MessageDialog_Message_Are_your_sure_delete_files,
                    null,
                    MessageDialogImage.Warning,
                    MessageDialogButtons.OkCancel,
                    Strings.Common_Delete,
                    Strings.Common_Dont_Delete,
                    false))
                {
                    return;
                }
            }

            if (_selectedDeletedFiles.Count >= AppConstants.MIN_NUMBER_OF_FILES_FOR_WARNING)
            {
                if(!ConfirmRestoreOrDelete(false, _selectedDeletedFiles.Count))
                {
                    return;
                }
            }

            _deleteFilesQueue.Delete(GetRestoreOrDeleteSource(), SelectedDeletedFiles);
        }

        /// <summary>
        /// Adds each selected file's full path to the exclusion list, then saves the exclusions
        /// once after the loop.
        /// </summary>
        public void ExcludeFile()
        {
            foreach (DeletedFileViewModel file in SelectedDeletedFiles)
            {
                _settingsManager.GlobalSettings.FileExclusions.FileExclusionList.Add(file.FullPath);
            }

            _settingsManager.SaveExclusions();
        }

        /// <summary>
        /// Registers each selected file's extension as a global exclusion, then saves the
        /// exclusions once after the loop.
        /// </summary>
        public void ExcludeFileType()
        {
            var exclusions = new List<string>();
            foreach (DeletedFileViewModel file in SelectedDeletedFiles)
            {
                if (!exclusions.Contains(file.Extension))
                {
                    exclusions.Add(file.Extension);
                }

                _settingsManager.GlobalSettings.FileExclusions.AddGlobalFileExtension(file.Extension);
            }

            _settingsManager.SaveExclusions();
        }

   

        /// <summary>
        /// The screen counts as busy while the delete queue is deleting files.
        /// </summary>
        protected override bool IsIdleAux()
        {
            return !_deleteFilesQueue.IsDeletingFiles;
        }

        /// <summary>
        /// Ignored while the screen is busy. In directory mode the open tree folders are refreshed
        /// as well, after the last search is run again.
        /// </summary>
        public override void Refresh()
        {
            if (IsIdle)
            {
                RedoLastSearch();
                if (IsSearchingByDirectory)
                {
                    _treeViewModel.RefreshOpenFolders();
                }
            }
        }

        /// <summary>
        /// The node is remembered before the request, so HandleDeleteDirectory knows what to remove
        /// when the answer arrives. The request goes to the node's own computer.
        /// </summary>
        public void DeleteFolder(DirectorySelectionNodeViewModel folder)
        {
            if (_settingsManager.GlobalSettings.ConfirmDeletionsFromRecoveryBin)
            {
                if (MessageDialogResult.Cancel == MessageDialog.ShowDialog(
                    Strings.MessageDialog_Heading_Confirm_Deletion,
                    Strings.MessageDialog_Message_Are_your_sure_delete_folder,
                    null,
                    MessageDialogImage.Warning,
                    MessageDialogButtons.OkCancel,
                    Strings.Common_Delete,
                    Strings.Common_Dont_Delete,
                    false))
                {
                    return;
                }
            }

            _folderBeingDeleted = folder;
            _undeleteManager.RequestDeleteDirectoryFromRecoveryBinManager.PerformRequest(folder.Path, folder.ComputerName);
        }

        /// <summary>
        /// A root node has no parent: drives and network shares are removed through their
        /// FileSelection, and other root types stay. A child node is removed from its parent's
        /// children, and the parent then becomes selected.
        /// </summary>
        private static void RemoveFolderFromTreeView(DirectorySelectionNodeViewModel folder)
        {
            BaseTreeViewItemViewModel parent = folder.Parent;

            if (parent == null)
            {
                if (folder.NodeType == FileSystemObjectType.NetworkShare || folder.NodeType == FileSystemObjectType.Drive)
                {
                    folder.FileSelection.RemoveVolume(folder);
                }

                return;
            }
            
            folder.Parent.Children.Remove(folder);
            parent.IsSelected = true;
        }

        /// <summary>
        /// The path is stored with a trailing backslash, so a node path C:\Temp becomes C:\Temp\ in
        /// the exclusion list.
        /// </summary>
        public void ExcludeFolder(DirectorySelectionNodeViewModel folder)
        {
            _settingsManager.GlobalSettings.FileExclusions.FileExclusionList.Add(folder.Path + "\\");
            _settingsManager.SaveExclusions();
        }

        /// <summary>
        /// Restores into the parent node's path; a root node has no parent, so the destination
        /// passed is null.
        /// </summary>
        public void RestoreFolder(DirectorySelectionNodeViewModel folder)
        {
            string parentPath = folder.Parent != null ? ((DirectorySelectionNodeViewModel)folder.Parent).Path : null;
            RestoreFolderAux(folder, folder.Path, parentPath);
        }

        /// <summary>
        /// Records the node for HandleRestoreFolder, then issues the restore on the configured
        /// computer.
        /// </summary>
        public void RestoreFolderAux(DirectorySelectionNodeViewModel node, string src, string dest)
        {
            _folderBeingRestored = node;
            RestoreDirectoryParam param = new RestoreDirectoryParam(src, true, dest);
            _undeleteManager.RequestRestoreDirectoryManager.PerformRequest(param, _settingsManager.ComputerName);
        }

        /// <summary>
        /// The directory the user chooses is passed to the callback, which starts the restore with
        /// that destination. The callback is set before the dialog is shown.
        /// </summary>
        public void RestoreFolderSomewhereElse(DirectorySelectionNodeViewModel folder)
        {
            IWindowManager windowManager = Container.Get<IWindowManager>();
            IFindDirectory findDirDialog = Container.Get<IFindDirectory>();
            
            ((FindDirectoryViewModel)findDirDialog).PrepareToBeShown(_settingsManager.ComputerName, 
                                                                     (string dest) => { RestoreFolderAux(folder, folder.Path, dest); });

            windowManager.ShowDialog(findDirDialog);
        }

        /// <summary>
        /// Only network-share nodes are handled. The node leaves the tree right away, without
        /// waiting for the response; HandleDisconnectShare then passes the names from the request
        /// to the tree.
        /// </summary>
        public void DisconnectShare(DirectorySelectionNodeViewModel shareFolder)
        {
            if(shareFolder.FileSystemObject.NodeType != FileSystemObjectType.NetworkShare)
            {
                return;
            }

            _undeleteManager.RequestDisconnectNetworkShareManager.PerformRequest(shareFolder.DisplayName, shareFolder.ComputerName);
            _treeViewModel.RemoveVolume(shareFolder);
            
        }

        public bool IsFilterButtonVisible
        {
            get{ return !this.IsProcessingSearch; }
        }

        /// <summary>
        /// The reconnect request is sent only when the dialog returned credentials and the user
        /// chose to connect; HandleReconnectShare handles the answer.
        /// </summary>
        public void ReconnectToNetworkShare(DirectorySelectionNodeViewModel shareFolder)
        {
            IWindowManager windowManager = Container.Get<IWindowManager>();
            ConnectAsViewModel connectAsDialog = (ConnectAsViewModel)Container.Get<IConnectAs>();
            connectAsDialog.PrepareToBeShown();

            windowManager.ShowDialog(connectAsDialog);

            if (connectAsDialog.HasCredentials && connectAsDialog.DoConnect)
            {
                CreateNewRemoteShareParam param = new CreateNewRemoteShareParam(
                    shareFolder.FileSystemObject.DisplayName, connectAsDialog.UserName, connectAsDialog.Password);

                _undeleteManager.RequestReconnectToNetworkShareManager.PerformRequest(param, shareFolder.FileSystemObject.ComputerName);
            }
        }

        /// <summary>
        /// In directory mode operations are tagged with the last searched folder and the search id,
        /// joined by '|', for example C:\Docs|7. Filter mode uses an empty tag.
        /// </summary>
        public override string GetRestoreOrDeleteSource()
        {
            if (IsSearchingByDirectory)
            {
                return _lastSearchCriteria.ParentDirectory + "|" + _searchId;
            }
            else
            {
                return string.Empty;
            }
           
        }

        /// <summary>
        /// Empty tags are ignored. A tag is split on '|', so C:\Docs|7 gives folder C:\Docs and id
        /// 7. A folder different from the last search is ignored; a matching folder with an id that
        /// differs from the current search id makes the last search run again.
        /// </summary>
        public override void OnRestoreOperationComplete(string sourceOfOperation)
        {
            if (string.IsNullOrEmpty(sourceOfOperation))
            {
                return;
            }

            string[] split = sourceOfOperation.Split('|');
            string dir = split[0];

            if (dir != _lastSearchCriteria.ParentDirectory)
            {
                return;
            }

            string id = split[1];

            if (_searchId != id)
            {
                RedoLastSearch();
            }
        }

        public override void OnRestoreOperationStart()
        {

        }

        /// <summary>
        /// The same tree share list that HandleNewNetworkShareData passes to the filter dialog's
        /// location list.
        /// </summary>
        public List<FileSystemItemViewModel> CurrentNetworkShares
        {
            get { return  _treeViewModel.NetworkShares; }
        }
    }
}
