using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// The one hub between the screens and the service. It owns a long-lived request object for
    /// each kind of request, so every screen that shows the same data listens to the same request,
    /// and the remote control that decides which computer the requests go to.
    /// </summary>
    public class UndeleteManager
    {
        private static readonly object InstanceLock = new object();
        private static UndeleteManager _instance;

        public static UndeleteManager GetInstance()
        {
            lock (InstanceLock)
            {
                return _instance ?? (_instance = new UndeleteManager());
            }
        }

        private UndeleteManager()
        {
            RemoteControlManager = new RemoteControlManager(this);

            RequestGetProductDataManager = new RequestGetProductData(this);
            RequestGetSettingsManager = new RequestGetSettings(this);
            RequestSaveSettingsManager = new RequestSaveSettings(this);
            RequestGetAppFilterInfoManager = new RequestGetAppFilterInfo(this);
            RequestSaveAppFilterInfoManager = new RequestSaveAppFilterInfo(this);
            RequestGetExclusionListManager = new RequestGetExclusionList(this);
            RequestSaveExclusionListManager = new RequestSaveExclusionList(this);
            RequestGetFileExtensionsManager = new RequestGetFileExtensions(this);
            RequestSaveFileExtensionsManager = new RequestSaveFileExtensions(this);
            RequestTopDocumentTypesManager = new RequestTopDocumentTypes(this);

            RequestRecoveryBinVolumesManager = new RequestRecoveryBinVolumes(this);
            RequestRecoveryBinNetworkSharesManager = new RequestRecoveryBinNetworkShares(this);
            RequestRecoveryBinDirConcurrentlyManager = new RequestRecoveryBinDirConcurrently(this);
            RequestDeletedFilesConcurrentlyManager = new RequestDeletedFilesConcurrently(this);
            RequestDeletedFilesFromFreeSpaceConcurrentlyManager = new RequestDeletedFilesFromFreeSpaceConcurrently(this);
            RequestFileVersionHistoryManager = new RequestFileVersionHistory(this);

            RequestRestoreFilesManager = new RequestRestoreFiles(this);
            RequestRestoreFromFreeSpaceManager = new RequestRestoreFromFreeSpace(this);
            RequestRestoreDirectoryManager = new RequestRestoreDirectory(this);
            RequestDeleteFileFromRecoveryBinManager = new RequestDeleteFileFromRecoveryBin(this);
            RequestDeleteDirectoryFromRecoveryBinManager = new RequestDeleteDirectoryFromRecoveryBin(this);
            RequestEmptyAllRecoveryBinsManager = new RequestEmptyAllRecoveryBins(this);

            RequestFileSystemVolumesManager = new RequestFileSystemVolumes(this);
            RequestFileSystemDirectoriesManager = new RequestFileSystemDirectories(this);
            RequestFileSystemFilesManager = new RequestFileSystemFiles(this);

            RequestCreateNewNetworkShareManager = new RequestCreateNewNetworkShare(this);
            RequestDisconnectNetworkShareManager = new RequestDisconnectNetworkShare(this);
            RequestReconnectToNetworkShareManager = new RequestReconnectToNetworkShare(this);

            RequestWipeFreeSpaceManager = new RequestWipeFreeSpace(this);
            RequestWipeFreeSpaceProgressManager = new RequestWipeFreeSpaceProgress(this);
            RequestCancelWipeFreeSpaceManager = new RequestCancelWipeFreeSpace(this);
        }

        public RemoteControlManager RemoteControlManager { get; private set; }

        /// <summary>
        /// The computer every request goes to unless it names another one.
        /// </summary>
        public string CurrentComputerName
        {
            get { return RemoteControlManager.CurrentComputerName; }
        }

        /// <summary>
        /// Set by ProductData once the licence data of the current computer has arrived.
        /// </summary>
        public ViewModels.ProductData ProductData { get; set; }

        public bool HasAdminPrivileges
        {
            get { return UserAdminHelper.IsAdmin(); }
        }

        public RequestGetProductData RequestGetProductDataManager { get; private set; }
        public RequestGetSettings RequestGetSettingsManager { get; private set; }
        public RequestSaveSettings RequestSaveSettingsManager { get; private set; }
        public RequestGetAppFilterInfo RequestGetAppFilterInfoManager { get; private set; }
        public RequestSaveAppFilterInfo RequestSaveAppFilterInfoManager { get; private set; }
        public RequestGetExclusionList RequestGetExclusionListManager { get; private set; }
        public RequestSaveExclusionList RequestSaveExclusionListManager { get; private set; }
        public RequestGetFileExtensions RequestGetFileExtensionsManager { get; private set; }
        public RequestSaveFileExtensions RequestSaveFileExtensionsManager { get; private set; }
        public RequestTopDocumentTypes RequestTopDocumentTypesManager { get; private set; }

        public RequestRecoveryBinVolumes RequestRecoveryBinVolumesManager { get; private set; }
        public RequestRecoveryBinNetworkShares RequestRecoveryBinNetworkSharesManager { get; private set; }
        public RequestRecoveryBinDirConcurrently RequestRecoveryBinDirConcurrentlyManager { get; private set; }
        public RequestDeletedFilesConcurrently RequestDeletedFilesConcurrentlyManager { get; private set; }
        public RequestDeletedFilesFromFreeSpaceConcurrently RequestDeletedFilesFromFreeSpaceConcurrentlyManager { get; private set; }
        public RequestFileVersionHistory RequestFileVersionHistoryManager { get; private set; }

        public RequestRestoreFiles RequestRestoreFilesManager { get; private set; }
        public RequestRestoreFromFreeSpace RequestRestoreFromFreeSpaceManager { get; private set; }
        public RequestRestoreDirectory RequestRestoreDirectoryManager { get; private set; }
        public RequestDeleteFileFromRecoveryBin RequestDeleteFileFromRecoveryBinManager { get; private set; }
        public RequestDeleteDirectoryFromRecoveryBin RequestDeleteDirectoryFromRecoveryBinManager { get; private set; }
        public RequestEmptyAllRecoveryBins RequestEmptyAllRecoveryBinsManager { get; private set; }

        public RequestFileSystemVolumes RequestFileSystemVolumesManager { get; private set; }
        public RequestFileSystemDirectories RequestFileSystemDirectoriesManager { get; private set; }
        public RequestFileSystemFiles RequestFileSystemFilesManager { get; private set; }

        public RequestCreateNewNetworkShare RequestCreateNewNetworkShareManager { get; private set; }
        public RequestDisconnectNetworkShare RequestDisconnectNetworkShareManager { get; private set; }
        public RequestReconnectToNetworkShare RequestReconnectToNetworkShareManager { get; private set; }

        public RequestWipeFreeSpace RequestWipeFreeSpaceManager { get; private set; }
        public RequestWipeFreeSpaceProgress RequestWipeFreeSpaceProgressManager { get; private set; }
        public RequestCancelWipeFreeSpace RequestCancelWipeFreeSpaceManager { get; private set; }
    }
}
