/*
 * Presents one drive's recovery-bin settings to the UI and turns raw sizes and percents into
 * display values. Reads and writes go straight through to a DriveSettings object. Global choices
 * such as fixed-size or common bins are read live from SettingsManager.GlobalSettings, so
 * SettingsManager must be set before those getters run. A string snapshot of the settings tracks
 * unsaved edits. Two static objects are shared by every drive: the settings view model that
 * receives wipe progress, and one WipeFreeSpaceViewModel. Activating a drive registers it with
 * that wipe model, and deactivating it deregisters it.
 */
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Utils;
using Priritix.Undelete.UI.Views;
using System;
using System.Globalization;
using System.Windows;

namespace Priritix.Undelete.UI.ViewModels
{
    public class DriveViewModel : ViewModelBase
    {
        public SettingsManager SettingsManager { get; set; }

        private DriveSettings _settings;
        /// <summary>
        /// Shared across all instances and fetched from the container by whichever constructor runs
        /// first; every later instance reuses it for wipe progress callbacks.
        /// </summary>
        private static DriveSettingsViewModel _vmDriveSettings;

        public event Action EmptyRecoveryBinInProgress;
        public event Action<int> EmptyRecoveryBinInProgressChange;
        public event Action DiskSpaceUpdated;
        public event Action ActiveMaxiumumPercentOfFreeSpaceUpdated;

        /// <summary>
        /// One wipe controller for all drives. Only the drive that registered through IsActive
        /// receives its callbacks.
        /// </summary>
        private static readonly WipeFreeSpaceViewModel _wipeFreeSpace = new WipeFreeSpaceViewModel();

        /// <summary>
        /// Builds its DriveSettings from raw sizes, percents and purge options, and marks this view
        /// model as the common recovery bin. That flag changes which setting categories
        /// IsSettingCategoryValid allows.
        /// </summary>
        public DriveViewModel(SettingsManager settingsMgr, ulong volTotalSize, uint pcntTotalSize, ulong volFreeSpaceSz, uint pcntFreeSpace, bool enableTimedPurge, uint timedPurgedPeriod)
        {
            if (_vmDriveSettings == null)
            {
                _vmDriveSettings = (DriveSettingsViewModel)Framework.Container.Get<IDriveSettings>();
            }
            LoadSettings(new DriveSettings(volTotalSize, pcntTotalSize, volFreeSpaceSz, pcntFreeSpace, enableTimedPurge, timedPurgedPeriod));
            SettingsManager = settingsMgr;
            IsCommonRecoveryBinViewModel = true;
        }

        /// <summary>
        /// Wraps an existing per-drive DriveSettings. SettingsManager is not set here, so the
        /// caller must assign it before any getter reads GlobalSettings.
        /// </summary>
        public DriveViewModel(DriveSettings driveSettings)
        {
            if (_vmDriveSettings == null)
            {
                _vmDriveSettings = (DriveSettingsViewModel)Framework.Container.Get<IDriveSettings>();
            }
            LoadSettings(driveSettings);
            IsCommonRecoveryBinViewModel = false;
        }

        public bool IsCommonRecoveryBinViewModel { set; get; }

        /// <summary>
        /// Replaces the settings and resets the saved snapshot, so freshly loaded settings report
        /// HasSettingChanged as false.
        /// </summary>
        public void LoadSettings(DriveSettings driveSettings)
        {
            _settings = driveSettings;
            _lastSavedSettings = _settings.ToString();
        }

        public string DisplayName
        {
            get { return _settings.DriveLabel; }
        }

        private DriveSettingCategory _selectedCategory;
        public DriveSettingCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                if (SelectedCategory == value)
                {
                    return;
                }

                _selectedCategory = value;
                NotifyOfPropertyChange(() => SelectedCategory);
            }
        }

        public string DriveLetter { set; get; }

        public bool UseRecoveryBin
        {
            get { return _settings.EnableRecoveryBin; }
            set
            {
                if (_settings.EnableRecoveryBin == value)
                {
                    return;
                }

                _settings.EnableRecoveryBin = value;
                NotifyOfPropertyChange(() => UseRecoveryBin);
            }
        }

        public bool AutoPurgeOldFiles
        {
            get { return _settings.EnableTimedPurge; }
            set
            {
                if (_settings.EnableTimedPurge == value)
                {
                    return;
                }

                _settings.EnableTimedPurge = value;
                NotifyOfPropertyChange(() => AutoPurgeOldFiles);
            }
        }

        public uint AutoPurgeDays
        {
            get { return _settings.TimedPurgePeriod; }
            // Unlike the other setters, this one raises no change notification, so bound views
            // refresh only on a later notify.
            set { _settings.TimedPurgePeriod = value; }
        }

        public uint MaximumPercentOfFreeSpace
        {
            get { return _settings.PercentOfFreeSpace; }
            set
            {
                if (value == _settings.PercentOfFreeSpace)
                {
                    return;
                }

                // Values above 100 are stored as 100; for example, setting 150 stores 100.
                _settings.PercentOfFreeSpace = value < 0 ? 0 : value > 100 ? 100 : value;
                // Every derived value (bin size, its text, the percent label, the fractional size)
                // depends on this percent, so all properties are refreshed, not just this one.
                NotifyAllPropertiesChange();
                Execute.OnUIThread(ActiveMaxiumumPercentOfFreeSpaceUpdated);
            }
        }

        public bool SaveMacShareFiles
        {
            get { return _settings.EnableDeletedFromMac; }
            set
            {
                if (_settings.EnableDeletedFromMac == value)
                {
                    return;
                }

                _settings.EnableDeletedFromMac = value;
                NotifyOfPropertyChange(() => SaveMacShareFiles);
            }
        }

        public bool AutoWipeFreeSpace
        {
            get { return _settings.AutoWipeFreeSpace; }
            set
            {
                if (_settings.AutoWipeFreeSpace == value)
                {
                    return;
                }

                _settings.AutoWipeFreeSpace = value;
                NotifyOfPropertyChange(() => AutoWipeFreeSpace);
            }
        }

        public bool ShouldSecureDelete
        {
            get { return _settings.EnableSecureDelete; }
            set
            {
                if (value)
                {
                    // Turning secure delete on needs confirmation: a warning dialog with OK and
                    // Cancel is shown, and the setting becomes true only if the user picks OK.
                    _settings.EnableSecureDelete = MessageDialog.ShowDialog(Strings.DriveSettings_SecureDeleteRecoveryBin,
                Strings.DriveSettings_SecureDeleteRecoveryBin_SecureDeleteRecoveryBin_Message,
                null,
                MessageDialogImage.Warning,
                MessageDialogButtons.OkCancel,
                Strings.Command_SecureDelete,
                Strings.Command_Dont_SecureDelete) == MessageDialogResult.Ok;
                }
                else
                {
                    _settings.EnableSecureDelete = false;
                }

                // Raised even when the user cancelled, so a bound checkbox snaps back to the
                // stored false.
                NotifyOfPropertyChange(() => ShouldSecureDelete);
            }
        }

        public bool IsEmptyRecoveryBinEnabled
        {
            get
            {
                return false;
            }
        }

        public void EmptyRecoveryBin()
        {
            // Only raises the event on the UI thread; the emptying itself is left to whoever
            // subscribes.
            Execute.OnUIThread(EmptyRecoveryBinInProgress);
        }

        public bool IsUsingIndividualRecoveryBins
        {
            get
            {
                // Inverts the global common-bin switch, and throws if SettingsManager has not been
                // assigned.
                return !(SettingsManager.GlobalSettings.UseCommonRecoveryBin);
            }
        }

        public string ComputerDisplayName
        {
            get { return SettingsManager.ComputerDisplayName; }
        }

        public ulong VolumeTotalSize
        {
            get { return _settings.VolumeTotalSize; }
        }

        public string VolumeTotalSizeText
        {
            get { return _settings.VolumeTotalSize.ToFileSize(); }
        }

        public ulong UsedSpace
        {
            // Used space is total minus free: 500 GB total with 200 GB free gives 300 GB.
            get { return VolumeTotalSize - FreeSpace; }
        }

        public string UsedSpaceText
        {
            get { return UsedSpace.ToFileSize(); }
        }

        public ulong FreeSpace
        {
            get { return _settings.VolumeFreeSpaceSize; }
        }

        public string FreeSpaceText
        {
            get { return FreeSpace.ToFileSize(); }
        }

        public uint PercentDiskSpaceUsed
        {
            // The cast truncates the fraction: 333 used of 1000 total is 33.3, reported as 33.
            get { return (uint)(((double)UsedSpace / VolumeTotalSize) * 100); }
        }

        public string PercentDiskSpaceUsedText
        {
            get { return PercentDiskSpaceUsed.ToString(CultureInfo.InvariantCulture) + "%"; }
        }

        /// <summary>
        /// Routes reads and writes to the total-size percent when the global fixed-size option is
        /// on, and to the free-space percent otherwise. Both setters clamp and refresh all
        /// properties.
        /// </summary>
        public uint ActiveRecoveryBinMaximumPercent
        {
            get
            {
                if (UseFixedSizeRecoveryBins)
                {
                    return MaximumPercentOfTotalSpace;
                }
                else
                {
                    return MaximumPercentOfFreeSpace;
                }
            }
            set
            {
                if (UseFixedSizeRecoveryBins)
                {
                    MaximumPercentOfTotalSpace = value;
                }
                else
                {
                    MaximumPercentOfFreeSpace = value;
                }
            }
        }

        public ulong RecoveryBinSpace
        {
            get
            {
                // Fixed-size bins take their percent of the total size, others of the free space:
                // 200 GB free at 15% gives 30 GB.
                return UseFixedSizeRecoveryBins ? Convert.ToUInt64(VolumeTotalSize * MaximumPercentOfTotalSpace / 100.0) : Convert.ToUInt64(FreeSpace * MaximumPercentOfFreeSpace / 100.0);
            }
        }

        public string RecoveryBinSpaceText
        {
            get { return RecoveryBinSpace.ToFileSize(); }
        }

        public string RecoveryBinSpaceLabelText
        {
            get { return RecoveryBinSpaceText + " " + Strings.Common_RecoveryBin; }
        }

        public string MaxiumumPercentOfFreeSpaceText
        {
            get { return ActiveRecoveryBinMaximumPercent.ToString(CultureInfo.InvariantCulture) + "%"; }
        }

        public double RecoveryBinDoublePercentOfTotalVolumeSize
        {
            get
            {
                // A fraction, not a percent: a 30 GB bin on a 500 GB volume gives 0.06.
                return ((double)RecoveryBinSpace / VolumeTotalSize);
            }
        }

        public uint MaximumPercentOfTotalSpace
        {
            get { return _settings.PercentOfTotalDisk; }
            set
            {
                if (value == _settings.PercentOfTotalDisk)
                {
                    return;
                }

                // Clamped like the free-space percent; a value of 120 is stored as 100.
                _settings.PercentOfTotalDisk = value < 0 ? 0 : value > 100 ? 100 : value;
                NotifyAllPropertiesChange();
                Execute.OnUIThread(ActiveMaxiumumPercentOfFreeSpaceUpdated);
            }
        }

        public bool UseFixedSizeRecoveryBins
        {
            get { return SettingsManager.GlobalSettings.UseFixedSizeRecoveryBins; }
        }

        public string ActiveMaximumPercentLabel
        {
            get
            {
                if (UseFixedSizeRecoveryBins)
                {
                    return Strings.DriveSettings_Percent_total_drive_size;
                }
                else
                {
                    return Strings.DriveSettings_percent_of_free_space;
                }
            }
        }

        private double _usedSpaceRectangleWidth;
        public double UsedSpaceRectangleWidth
        {
            get { return _usedSpaceRectangleWidth; }
            set
            {
                if (_usedSpaceRectangleWidth == value)
                {
                    return;
                }

                _usedSpaceRectangleWidth = value;
                NotifyOfPropertyChange(() => UsedSpaceRectangleWidth);
            }
        }

        private double _maximumSpaceRectangleWidth;
        public double MaximumSpaceRectangleWidth
        {
            get { return _maximumSpaceRectangleWidth; }
            set
            {
                if (_maximumSpaceRectangleWidth == value)
                {
                    return;
                }

                _maximumSpaceRectangleWidth = value;
                NotifyOfPropertyChange(() => MaximumSpaceRectangleWidth);
            }
        }

        // determine if the settings changed after saving via has settings changed
        private string _lastSavedSettings;
        /// <summary>
        /// Call after the settings are saved, so HasSettingChanged measures edits from that point
        /// on.
        /// </summary>
        public void SetLastSaved()
        {
            _lastSavedSettings = _settings.ToString();
        }

        public bool HasSettingChanged
        {
            get
            {
                // Compares ordinal string snapshots, so it notices a change only in fields that
                // DriveSettings.ToString includes. An edit that is later undone counts as
                // unchanged again.
                return (string.CompareOrdinal(_lastSavedSettings, _settings.ToString()) != 0);
            }
        }

        public void WipeFreeSpace()
        {
            // Wipe start and cancel go to the shared controller, which acts on whichever drive
            // last registered through IsActive.
            _wipeFreeSpace.StartWipe();
        }

        public void CancelWipeFreeSpace()
        {
            _wipeFreeSpace.CancelWipe();
        }

        public bool IsWipeInProgress
        {
            get
            {
                return _wipeFreeSpace.IsWipeInProgress;
            }
        }

        public bool CanStartWiping
        {
            get
            {
                return _wipeFreeSpace.CanStartWiping;
            }
        }

        public string WipeButtonText
        {
            get
            {
                // When another drive is already wiping, the button names that drive using the busy
                // format string instead of offering to wipe now.
                if (!_wipeFreeSpace.IsCurrentlyWipingAnotherDrive)
                {
                    return Strings.DriveSettings_WipeFreeSpace_WipeNow;
                }
                else
                {
                    return string.Format(Strings.DriveSettings_WipeFreeSpace_Busy, _wipeFreeSpace.DriveWithWipeInProgress);
                }
            }
        }

        #region Settings Categories

        /// <summary>
        /// For the common-bin view model, auto purge is always shown and Mac shares never are. The
        /// total-size percent shows only with fixed-size bins, the free-space percent only without
        /// them, and the bin, secure delete and wipe pages are hidden. A per-drive view model shows
        /// those last three pages always. Its other pages also require individual bins, and the
        /// percent pages additionally require the matching fixed-size mode. Any category not listed
        /// counts as valid.
        /// </summary>
        private bool IsSettingCategoryValid(DriveSettingCategory category)
        {
            bool isValid = true;
            switch (category)
            {
                case DriveSettingCategory.AutoPurgeOlderFiles:
                    isValid = IsCommonRecoveryBinViewModel ? true : IsUsingIndividualRecoveryBins;
                    break;

                case DriveSettingCategory.FilesDeletedOnMacShares:
                    isValid = IsCommonRecoveryBinViewModel ? false : IsUsingIndividualRecoveryBins;
                    break;

                case DriveSettingCategory.TotalDiskSpacePercentage:
                    isValid = IsCommonRecoveryBinViewModel ? UseFixedSizeRecoveryBins : IsUsingIndividualRecoveryBins && UseFixedSizeRecoveryBins;
                    break;

                case DriveSettingCategory.FreeSpacePercentage:
                    isValid = IsCommonRecoveryBinViewModel ? !UseFixedSizeRecoveryBins : IsUsingIndividualRecoveryBins && !UseFixedSizeRecoveryBins;
                    break;

                case DriveSettingCategory.RecoveryBin:
                    isValid = !IsCommonRecoveryBinViewModel;
                    break;

                case DriveSettingCategory.SecureDelete:
                    isValid = !IsCommonRecoveryBinViewModel;
                    break;

                case DriveSettingCategory.WipeFreeSpace:
                    isValid = !IsCommonRecoveryBinViewModel;
                    break;
            }
            return isValid;
        }

        /// <summary>
        /// If the current category is not allowed, it steps upward through the enum values from
        /// AutoPurgeOlderFiles to WipeFreeSpace and selects the first allowed one. If none is
        /// allowed, the selection stays unchanged.
        /// </summary>
        private void EnsureCategoryIsValid()
        {
            if (!IsSettingCategoryValid(SelectedCategory))
            {
                for (var nextCategory = DriveSettingCategory.AutoPurgeOlderFiles; nextCategory <= DriveSettingCategory.WipeFreeSpace; nextCategory++)
                {
                    if (IsSettingCategoryValid(nextCategory))
                    {
                        SelectedCategory = nextCategory;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// These flags let the view enable each page with the same rules that EnsureCategoryIsValid
        /// uses to pick one.
        /// </summary>
        public bool IsFreeSpacePercentageViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.FreeSpacePercentage); }
        }

        public bool IsTotalDiskSpacePercentageViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.TotalDiskSpacePercentage); }
        }

        public bool IsAutoPurgeViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.AutoPurgeOlderFiles); }
        }

        public bool IsFilesDeletedOnMacSharesViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.FilesDeletedOnMacShares); }
        }
        public bool IsRecoveryBinViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.RecoveryBin); }
        }

        public bool IsSecureDeleteViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.SecureDelete); }
        }

        public bool IsWipeFreeSpaceViewEnabled
        {
            get { return IsSettingCategoryValid(DriveSettingCategory.WipeFreeSpace); }
        }

        #endregion Settings Categories

        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            // Activation first fixes a category that the current global mode has ruled out, then
            // registers this drive so it receives wipe callbacks. Deactivation releases the shared
            // wipe controller. Both paths refresh every binding.
            set
            {
                if (value == _isActive)
                {
                    return;
                }

                _isActive = value;
                if (_isActive)
                {
                    EnsureCategoryIsValid();
                    _wipeFreeSpace.RegisterDrive(this);
                }
                else
                {
                    _wipeFreeSpace.DeregisterDrive();
                }
                NotifyAllPropertiesChange();
            }
        }

        /// <summary>
        /// Refreshes only the three properties that read the wipe controller's state.
        /// </summary>
        public void NotifyOfWipeStateChange()
        {
            NotifyOfPropertyChange(() => IsWipeInProgress);
            NotifyOfPropertyChange(() => CanStartWiping);
            NotifyOfPropertyChange(() => WipeButtonText);
        }

        public void OnWipeProgress(WipeProgressInfo progress)
        {
            // Forwards the percent complete to the shared drive-settings view model.
            _vmDriveSettings.DriveViewModelOnWipeFreeSpaceProgress(progress.PercentComplete);
        }

        /// <summary>
        /// Reports the stop, with whether it was cancelled, then refreshes the wipe state so the
        /// button text and its enabled state update.
        /// </summary>
        public void OnWipeComplete(bool wasCanceled)
        {
            _vmDriveSettings.DriveViewModelOnWipeFreeSpaceStopped(wasCanceled);
            NotifyOfWipeStateChange();
        }

        public event Action GlobalSettingChanged;

        /// <summary>
        /// Called when a global option changes. Many getters read GlobalSettings live, so the event
        /// is raised on the UI thread and every property is re-notified.
        /// </summary>
        public void SetGlobalSettingChanged()
        {
            Execute.OnUIThread(GlobalSettingChanged);
            NotifyAllPropertiesChange();
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
