/*
 * Loads and saves the undelete service's settings for the connected computer and exposes them as
 * drive, common bin and global view models. Loading is a chain. Load sends the main settings
 * request, and its handler, on success, sends the app filter, exclusion list and file extension
 * requests. Each response sets its own flag, and once all four are set, the current values become
 * the saved baseline and Loaded is raised. Saving compares the view models with that baseline and
 * sends only the parts that changed. Access rules decide whether loading and saving run at all,
 * and access changes raise MainMenuStateChanged.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Views;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
    [Export(typeof(ISettingsManager))]
    public class SettingsManager : ISettingsManager
    {
        /// <summary>
        /// Stays true until the first settings response has been handled; HandleError uses it to
        /// tell a failed startup (shut the application down) from a later denial (show a warning).
        /// </summary>
        private bool _isFirstTime = true;
        private readonly DriveCollectionViewModel _drives = new DriveCollectionViewModel();



        /// <summary>
        /// Set when the first settings request fails; nothing in this class clears it.
        /// </summary>
        public bool StartUpFailed { get; private set; }

        private bool _isAccessDenied;

        private readonly UndeleteManager _undeleteManager;
        private readonly GlobalSettingsViewModel _globalSettings;

        private readonly RequestGetSettings _settingsRequestManager;
        private readonly RequestGetAppFilterInfo _getAppFilterInfoManager;
        private readonly RequestGetExclusionList _getExclusionListManager;
        private readonly RequestGetFileExtensions _getFileExtensionsManager;
        private readonly RequestSaveSettings _saveSettingsRequestManager;
        private readonly RequestSaveAppFilterInfo _saveAppFilterInfoManager;
        private readonly RequestSaveExclusionList _saveExclusionListManager;
        private readonly RequestSaveFileExtensions _saveFileExtensionsManager;

        public DriveCollectionViewModel Drives
        {
            get
            {
                return _drives;
            }
        }

        public string ComputerName { get; private set; }

        public SettingsManager()
        {
            ComputerName = string.Empty;

            _drives.SettingsManager = this;

            _undeleteManager = UndeleteManager.GetInstance();
            // The cast assumes the registered IGlobalSettings is a GlobalSettingsViewModel; any
            // other implementation throws InvalidCastException here.
            _globalSettings = (GlobalSettingsViewModel)Container.Get<IGlobalSettings>();
            _globalSettings.SettingsManager = this;

            _settingsRequestManager = _undeleteManager.RequestGetSettingsManager;
            _getAppFilterInfoManager = _undeleteManager.RequestGetAppFilterInfoManager;
            _getExclusionListManager = _undeleteManager.RequestGetExclusionListManager;
            _getFileExtensionsManager = _undeleteManager.RequestGetFileExtensionsManager;
            _saveSettingsRequestManager = _undeleteManager.RequestSaveSettingsManager;
            _saveAppFilterInfoManager = _undeleteManager.RequestSaveAppFilterInfoManager;
            _saveExclusionListManager = _undeleteManager.RequestSaveExclusionListManager;
            _saveFileExtensionsManager = _undeleteManager.RequestSaveFileExtensionsManager;

            // Only the four load requests are subscribed; save requests are sent without this
            // class handling their responses.
            _settingsRequestManager.OnUpdatedData += GetSettingsRequestManagerOnOnUpdatedData;
            _getAppFilterInfoManager.OnUpdatedData += GetAppFilterInfoManagerOnOnUpdatedData;
            _getExclusionListManager.OnUpdatedData += GetExclusionListManagerOnOnUpdatedData;
            _getFileExtensionsManager.OnUpdatedData += GetFileExtensionsManagerOnOnUpdatedData;
            _undeleteManager.RemoteControlManager.OnChangeComputer += UndeleteManager_OnChangedComputer;
        }

        public void ConnectToComputer(string computerName)
        {
            // Saving happens before ComputerName changes, so pending edits go to the computer that
            // was connected until now.
            SaveAll();
            ComputerName = computerName;
            // Access is recomputed for the new computer before loading, because Load does nothing
            // while access is denied.
            InitSettingAccess(_undeleteManager.ProductData.IsClient, _undeleteManager.HasAdminPrivileges);
            Load();
        }

        private void GetFileExtensionsManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs undeleteRequestResponseArgs)
        {
            Execute.OnUIThread(() =>
            {
                // The output is applied and the flag set even when HandleError has just reported
                // an error; the app filter and exclusion handlers behave the same way.
                HandleError(undeleteRequestResponseArgs);

                lock (_getFileExtensionsManager.Lock)
                {
                    _globalSettings.FileExclusions.SaveExtensionsList = _getFileExtensionsManager.Output;

                    _areFileExtensionsLoaded = true;
                    RaiseLoadedEvent(); 
                }
            });
        }

        protected void UndeleteManager_OnChangedComputer(object sender, EventArgs e)
        {
            // Access is recomputed only for the local computer; for a remote one the previous flag
            // stays, yet the menu is told to refresh either way.
            if (_undeleteManager.RemoteControlManager.IsCurrentComputerLocal())
            {
                IsSettingAccessDenied = !_undeleteManager.HasAdminPrivileges;
            }
            RaiseMainMenuStateChanged();
        }

        public bool IsSettingAccessDenied {
            get { return _isAccessDenied; }
            set
            {
                // Raises MainMenuStateChanged only on a real change, so repeated HandleError calls
                // with the same outcome stay quiet.
                if (_isAccessDenied != value)
                {
                    _isAccessDenied = value;
                    RaiseMainMenuStateChanged();    
                }
            }
        }

        /// <summary>
        /// One flag per load request, and IsLoaded needs all four. Nothing here resets them, so
        /// after the first full load every later response raises Loaded again.
        /// </summary>
        private bool _areSettingsLoaded;
        private bool _areExclusionsLoaded;
        private bool _areAppFiltersLoaded;
        private bool _areFileExtensionsLoaded;

        public void RaiseMainMenuStateChanged()
        {
            if (MainMenuStateChanged != null)
            {
                MainMenuStateChanged();
            }
        }

        public GlobalSettingsViewModel GlobalSettings
        {
            get { return _globalSettings; }
        }

        private void GetExclusionListManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs args)
        {
            Execute.OnUIThread(() =>
            {
                HandleError(args);

                lock (_getExclusionListManager.Lock)
                {
                    _globalSettings.FileExclusions.LoadFileExclusions(_getExclusionListManager.Output);
                    _areExclusionsLoaded = true;
                    RaiseLoadedEvent();
                }                
            });
        }

        private void GetAppFilterInfoManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs args)
        {
            Execute.OnUIThread(() =>
            {
                HandleError(args);

                lock (_getAppFilterInfoManager.Lock)
                {
                    _globalSettings.AppFilterItems = _getAppFilterInfoManager.Output;
                    _areAppFiltersLoaded = true;
                    RaiseLoadedEvent();
                }
            }); 

        }

        public bool IsConnectedToLocalComputer
        {
            get { return _undeleteManager.RemoteControlManager.IsCurrentComputerLocal(); }
        }

        private void HandleError(UndeleteRequestResponseArgs e)
        {
            // Error code 0 means success and clears any earlier denial.
            if (e.ErrorCode == 0)
            {
                IsSettingAccessDenied = false;
                return;
            }

            // Only the settings handler clears _isFirstTime, and it does so after calling this
            // method; the other three requests are sent after that, so their errors always take
            // this warning path.
            if (!_isFirstTime)
            {
                IsSettingAccessDenied = true;
                MessageDialog.ShowDialog(Strings.Common_Warning, Strings.MessageDialog_Access_to_settings_denied, null, MessageDialogImage.Warning);
                return;
            }

            // A failure on the very first settings request is fatal: the error dialog is shown,
            // then shutdown runs only when an Application instance exists.
            StartUpFailed = true;
            MessageDialog.ShowDialog(Strings.Common_Error, Strings.MessageDialog_Message_Could_not_retrieve_info_from_service, null, MessageDialogImage.Error);
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }

        private void GetSettingsRequestManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
            {
                HandleError(e);

                _isFirstTime = false;

                // On denial or failed startup, nothing is loaded and the follow-up requests are
                // not sent, so this response adds nothing toward IsLoaded.
                if (IsSettingAccessDenied || StartUpFailed)
                {
                    return;
                }

                lock (_settingsRequestManager.Lock)
                {
                    _allSettings = _settingsRequestManager.Output;

                    // Drives are matched by label. Example: the list shows C: and D: and the
                    // service returns D: and E:; C: is removed, E: is added as a new view model
                    // and D: reloads its settings.
                    var apiDriveNames = _allSettings.DriveSettings.Select(d => d.DriveLabel).ToList();
                    var currentDriveNames = _drives.Select(d => d.DisplayName).ToList();
                    var removedReferences = _drives.Where(d => !apiDriveNames.Contains(d.DisplayName)).ToList();
                    foreach (var removedDrive in removedReferences)
                    {
                        _drives.Remove(removedDrive);
                    }

                    // Every drive left after the removal has a label in the response, so First
                    // below always finds a match; with duplicate labels it takes the first one.
                    var existingDrives = _drives.Where(d => apiDriveNames.Contains(d.DisplayName)).ToList();
                    var newDrives = _allSettings.DriveSettings.Where(d => !currentDriveNames.Contains(d.DriveLabel)).ToList();

                    foreach (var newDrive in newDrives)
                    {
                        _drives.Add(new DriveViewModel(newDrive) { SettingsManager = this });
                    }


                    // A fresh view model holds the six common bin values each time settings
                    // arrive; SetCommonBinSettingsInGlobalSettings maps the same fields back on
                    // save.
                    _commonBinSettings = new DriveViewModel(this, _allSettings.FixedSizeCommonBinVolumeSize,
                                                    _allSettings.FixedSizeCommonBinRatio, _allSettings.AutoCommonBinVolumeSize,
                                                    _allSettings.AutoCommonBinRatio, _allSettings.CommonBinTimedPurge,
                                                    _allSettings.CommonBinPurgeTimePeriod);

                    foreach (var changedDrive in existingDrives)
                    {
                        changedDrive.LoadSettings(_allSettings.DriveSettings.First(d => d.DriveLabel == changedDrive.DisplayName));
                    }

                    _globalSettings.Load(_allSettings);
                    _areSettingsLoaded = true;
                    RaiseLoadedEvent();
                }

                // The other three loads start only after the main settings were applied, and all
                // go to the same ComputerName.
                IsSettingAccessDenied = false;
                _getAppFilterInfoManager.PerformRequest(ComputerName);
                _getExclusionListManager.PerformRequest(ComputerName);
                _getFileExtensionsManager.PerformRequest(ComputerName);
            });
        }

        private void RaiseLoadedEvent()
        {
            // Fires only once all four parts are in; SetLastSaved first makes the loaded values
            // the baseline, so HasSettingChanged reports false until the user edits something.
            if (IsLoaded)
            {
                SetLastSaved();
                Execute.OnUIThread(Loaded);                
            }
        }

        public void InitSettingAccess(bool isClientEdition, bool hasAdminPrivilegesLocally)
        {
            bool isAccessDenied = false;
            // Client edition denies access outright; otherwise access is denied only on the local
            // computer without admin rights, so remote computers stay open regardless of local
            // privileges.
            if (isClientEdition)
            {
                isAccessDenied = true;
            }
            else if ((!hasAdminPrivilegesLocally) && _undeleteManager.RemoteControlManager.IsCurrentComputerLocal())
            {
                isAccessDenied = true;
            }
            IsSettingAccessDenied = isAccessDenied;
        }

        public void Load()
        {
            if (!IsSettingAccessDenied)
            {
                _settingsRequestManager.PerformRequest(ComputerName);
            }
        }

        public bool IsLoaded
        {
            get { return _areSettingsLoaded && _areExclusionsLoaded && _areAppFiltersLoaded && _areFileExtensionsLoaded; }
        }

        public event Action Loaded;

        public event Action MainMenuStateChanged;

        public DriveViewModel CommonBinSettings
        {
            get { return _commonBinSettings; }
        }

        private bool HasSettingChanged()
        {
            // _commonBinSettings is set only by the settings response, so before the first load
            // this reports no change.
            if (_commonBinSettings == null || _globalSettings == null || _drives == null)
            {
                return false;
            }
            
            var commonBinChanged = _commonBinSettings.HasSettingChanged;
            if (_globalSettings.HasSettingChanged || _drives.Any(d => d.HasSettingChanged))
            {
                return true;
            }

            return commonBinChanged;
        }

        private void SetCommonBinSettingsInGlobalSettings(UndeleteSettings settings, DriveViewModel commonBin)
        {
            settings.FixedSizeCommonBinVolumeSize = commonBin.VolumeTotalSize;
            settings.FixedSizeCommonBinRatio = commonBin.MaximumPercentOfTotalSpace;
            settings.AutoCommonBinVolumeSize = commonBin.FreeSpace;
            settings.AutoCommonBinRatio = commonBin.MaximumPercentOfFreeSpace;
            settings.CommonBinTimedPurge = commonBin.AutoPurgeOldFiles;
            settings.CommonBinPurgeTimePeriod = commonBin.AutoPurgeDays;
        }

        private void SetNonUserControlledSettings(UndeleteSettings settings)
        {
            // SecureDeleteBin is derived, not edited: true when at least one drive enables secure
            // delete, false when none does or the list is empty.
            var foundSecureDeleteBin = false;
            foreach (var driveSetting in settings.DriveSettings)
            {
                if (driveSetting.EnableSecureDelete)
                {
                    foundSecureDeleteBin = true;
                    break;
                }
            }

            settings.SecureDeleteBin = foundSecureDeleteBin;
        }

        public void SaveSettings()
        {
            if (IsSettingAccessDenied)
            {
                return;
            }

            if (!HasSettingChanged())
            {
                return;
            }

            // Copies the common bin view model back into the object last loaded from the service,
            // then sends that whole object, not just the changed fields.
            SetCommonBinSettingsInGlobalSettings(_allSettings, _commonBinSettings);
            SetNonUserControlledSettings(_allSettings);
            _saveSettingsRequestManager.PerformRequest(_allSettings, ComputerName);
            // The baseline moves as soon as the request is sent, without waiting for the save to
            // finish.
            SetLastSaved();
        }

        private void SetLastSaved()
        {
            // When access is not denied, _commonBinSettings is non-null on both paths here:
            // RaiseLoadedEvent passes only after settings loaded, and SaveSettings only after
            // HasSettingChanged found it set.
            if (IsSettingAccessDenied)
            {
                return;
            }

            _globalSettings.SetLastSaved();
            _commonBinSettings.SetLastSaved();
            foreach (var drive in Drives)
            {
                drive.SetLastSaved();
            }
        }

        internal void SaveAppFilter()
        {
            if (IsSettingAccessDenied)
            {
                return;
            }

            if (!_globalSettings.HasAppFilterChanged)
            {
                return;
            }

            _saveAppFilterInfoManager.PerformRequest(_globalSettings.AppFilterItems, ComputerName);
            // As in SaveSettings, the baseline is updated as soon as the request is sent.
            _globalSettings.SetLastSaved();
        }

        internal void SaveExclusions()
        {
            if (IsSettingAccessDenied)
            {
                return;
            }

            if (!_globalSettings.FileExclusions.HasChanged)
            {
                return;
            }

            // A copy of the exclusion list is sent, so the request does not hold the view model's
            // own collection; the extension list is sent as is, and both go whenever the
            // exclusions changed.
            _saveExclusionListManager.PerformRequest(new List<string>(_globalSettings.FileExclusions.FileExclusionList), ComputerName);
            _saveFileExtensionsManager.PerformRequest(_globalSettings.FileExclusions.SaveExtensionsList, ComputerName);
            _globalSettings.FileExclusions.SetLastSaved();
        }

        public string ComputerDisplayName
        {
            get
            {
                // With no computer name set, the current computer's name plus a local suffix is
                // shown instead.
                if (!string.IsNullOrEmpty(ComputerName))
                {
                    return ComputerName;
                }
                return _undeleteManager.CurrentComputerName + Strings.SettingsManager_LocalMachineSuffix;
            }
        }

        public bool IsSaving
        {
            get
            {
                // True while any of the four save requests is still running.
                return _saveSettingsRequestManager.IsRequestInProgress ||
                    _saveExclusionListManager.IsRequestInProgress ||
                    _saveFileExtensionsManager.IsRequestInProgress ||
                    _saveAppFilterInfoManager.IsRequestInProgress;
            }
        }

        private DriveViewModel _commonBinSettings;
        private UndeleteSettings _allSettings;

        internal void SaveAll()
        {
            if (IsSettingAccessDenied)
            {
                return;
            }

            // Each call re-checks access and sends only its own changed part. Exclusions go first:
            // SaveSettings marks the exclusion list saved too.
            SaveExclusions();
            SaveSettings();
            SaveAppFilter();
        }
    }
}
