namespace Priritix.Undelete.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Utils;

    /// <summary>
    /// The versions of one deleted file, newest first. A version is restored to the file's
    /// original folder, or deleted from the recovery bin; both requests carry IsFromVersionWindow.
    /// </summary>
    [Export(typeof(IFileVersions))]
    public class FileVersionsViewModel : DkScreen, IFileVersions, IRestoreFileScreen
    {
        private readonly RequestFileVersionHistory _requestVersions;
        private readonly RestoreFilesQueue _restoreFilesQueue;
        private readonly DeleteFilesQueue _deleteFilesQueue;
        private readonly ProductData _productData;
        private readonly ObservableCollection<DeletedFileViewModel> _versions = new ObservableCollection<DeletedFileViewModel>();
        private DeletedFileViewModel _selectedVersion;

        public FileVersionsViewModel()
        {
            _productData = (ProductData)Container.Get<IProductData>();
            _requestVersions = UndeleteManager.GetInstance().RequestFileVersionHistoryManager;
            _requestVersions.OnUpdatedData += HandleVersionsData;
            _restoreFilesQueue = new RestoreFilesQueue(this, AppConstants.RESTORE_QUEUE_BATCH_SIZE);
            _deleteFilesQueue = new DeleteFilesQueue(this);
            _deleteFilesQueue.FileDeleted += RemoveItemFromDeletedFiles;
        }

        public DeletedFileViewModel DeletedFile { get; set; }

        public bool IsFromCommandLine { get; set; }

        public ObservableCollection<DeletedFileViewModel> Versions
        {
            get { return _versions; }
        }

        public DeletedFileViewModel SelectedVersion
        {
            get { return _selectedVersion; }
            set
            {
                _selectedVersion = value;
                NotifyAllPropertiesChange();
            }
        }

        /// <summary>
        /// Asks the service for the versions of DeletedFile, looked up by its original folder (or,
        /// from the command line, the folder it was given).
        /// </summary>
        public void PrepareToBeShown()
        {
            _versions.Clear();
            SelectedVersion = null;
            DeletedFileInfo file = DeletedFile.FileInfo;
            string folder = string.IsNullOrEmpty(file.OriginalLocation) ? file.FullParentDirectory : file.OriginalLocation;
            _requestVersions.PerformRequest(new FileVersionHistoryParam(folder, file.Name, file.FileState), file.ComputerName ?? "");
        }

        private void HandleVersionsData(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
            {
                if (!e.LastCall)
                    return;

                _versions.Clear();
                lock (_requestVersions.Lock)
                {
                    foreach (DeletedFileInfo version in _requestVersions.Output)
                    {
                        _versions.Add(new DeletedFileViewModel(version) { VersionNumber = version.VersionNumber });
                    }
                }
                NotifyAllPropertiesChange();
            });
        }

        private List<DeletedFileViewModel> SelectedVersions
        {
            get { return new List<DeletedFileViewModel> { _selectedVersion }; }
        }

        /// <summary>
        /// The licence check of the other restore screens holds here too.
        /// </summary>
        public bool CanRestoreVersion
        {
            get { return _selectedVersion != null && !_restoreFilesQueue.IsRestoringFiles && !_productData.HasExpired; }
        }

        public bool CanDeleteVersion
        {
            get { return _selectedVersion != null && !_deleteFilesQueue.IsDeletingFiles; }
        }

        public void RestoreVersion()
        {
            if (CanRestoreVersion)
                _restoreFilesQueue.Restore(string.Empty, SelectedVersions, false);
        }

        public void DeleteVersion()
        {
            if (CanDeleteVersion)
                _deleteFilesQueue.Delete(string.Empty, SelectedVersions);
        }

        public void RefreshRestoreControls()
        {
            NotifyAllPropertiesChange();
        }

        public bool OpenAfterRestore
        {
            get { return false; }
        }

        public void RemoveItemFromDeletedFiles(DeletedFileViewModel file)
        {
            var version = _versions.FirstOrDefault(v => v.ID == file.ID);
            if (version != null)
                _versions.Remove(version);
            if (_selectedVersion == file)
                SelectedVersion = null;
        }

        public void OnRestoreOperationComplete(string source)
        {
            NotifyAllPropertiesChange();
        }
    }
}
