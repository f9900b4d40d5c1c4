/*
 * Exposes the global undelete settings to a bound screen by reading and writing the
 * UndeleteSettings object passed to Load; most properties dereference it without a null check.
 * Change tracking compares a serialized snapshot, taken in Load or SetLastSaved, against a fresh
 * serialization, while app filters are compared as a pipe-joined string. App filter choices live
 * as IsSelected flags on the AvailableExtensions collection: assigning AppFilterItems pushes
 * stored filters onto those flags, and HasAppFilterChanged pulls them back into the list.
 * Recovery-bin setters mark every drive in SettingsManager as changed.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Views;
    using Priritix.Undelete.UI.Properties;
    #endregion

    /// <summary>
    /// The screen model for the Global Settings screen.
    /// </summary>
    [Export(typeof(IGlobalSettings))]
    public class GlobalSettingsViewModel : DkScreen, IGlobalSettings
  	{
        public GlobalSettingsViewModel()
        {
            // The first app is selected at once, so SelectedApp and AppExtensions have a value
            // before any user choice.
            _availableExtensions = new AvailableExtensions();
            _selectedApp = _availableExtensions[0];
            _fileExclusions = new FileExclusionViewModel();
        }
        public AvailableExtensions AvailableAppFilter
        {
            get {
                return _availableExtensions;
            }
        }
        public AppExtensions SelectedApp
        {
            get { return _selectedApp; }
            set
            {
                // Null is ignored, so this setter never leaves SelectedApp null for AppExtensions
                // or the select-all logic.
                if (value == null)
                        return;
                _selectedApp = value;
                // Writes the field, not the property, because the property setter would overwrite
                // every extension's IsSelected; with three extensions of which two are ticked, the
                // flag becomes false.
                _selectAllAppExtensions = SelectedApp.ExtensionList.All(e => e.IsSelected);
                NotifyOfPropertyChange(() => AppExtensions);
                NotifyOfPropertyChange(() => SelectAllAppExtensions);
            }
        }
        public List<AppExtension> AppExtensions
        {
            get { return SelectedApp.ExtensionList; }
        }

        /// <summary>
        /// Assigned from outside; Drives, ComputerDisplayName, DriveNames and CanClose all need it
        /// set.
        /// </summary>
        public SettingsManager SettingsManager { get; set; }

        public bool UseCommonRecoveryBin
        {
            get { return _settings.CommonRecoverBin; }
            set
            {
                if (value == _settings.CommonRecoverBin) return;
                _settings.CommonRecoverBin = value;
                // default it to first driveInfo
                if (value && string.IsNullOrEmpty(CommonRecoveryBinDrive))
                {
                    // Going through the property raises its notification and marks the drives;
                    // this assumes at least one drive exists.
                    CommonRecoveryBinDrive = SettingsManager.Drives[0].DisplayName;
                }
                NotifyOfPropertyChange(() => UseCommonRecoveryBin);
                NotifyAllPropertiesChange();
                // Runs after CommonRecoverBin is stored, so each drive sees the new value.
                UpdateDriveSettings();
            }
        }

        private void UpdateDriveSettings()
        {
            // Update each drive so the setting changed marker is set correctly
            foreach (var drive in SettingsManager.Drives)
                drive.SetGlobalSettingChanged();
        }

        public bool UseFixedSizeRecoveryBins
        {
            // The screen shows the inverse of the stored AutoSizeRecoveryBin flag: ticking fixed
            // size stores false.
            get { return !_settings.AutoSizeRecoveryBin; }
            set
            {
                // The stored flag is compared with the negated value, so the drives are only
                // marked when something really changes.
                if (_settings.AutoSizeRecoveryBin == !value) return;
                _settings.AutoSizeRecoveryBin = !value;
                UpdateDriveSettings();
            }
        }

        /// <summary>
        /// Read-only; its value is set only by the AutoPurgeBin setter.
        /// </summary>
        public bool DisableFullRecoveryBin
        {
            get { return _settings.DisableWhenFull; }
        }

        public bool AutoPurgeBin
        {
            get
            {
                return _settings.AutoPurge;
            }
            set
            {
                if (_settings.AutoPurge == value) return;
                _settings.AutoPurge = value;
                // Keeps the two flags opposite: turning auto-purge on clears DisableWhenFull,
                // turning it off sets it, and both bindings are then notified.
                _settings.DisableWhenFull = value == false;
                NotifyOfPropertyChange(() => AutoPurgeBin);
                NotifyOfPropertyChange(() => DisableFullRecoveryBin);
            }
        }

        public bool DisplayFullRecoveryBinWarning
        {
            get { return _settings.BinFullWarning; }
            set { _settings.BinFullWarning = value; }
        }

        public bool DoNotSaveZeroLengthFiles
        {
            get { return _settings.DoNotSaveZeroLengthFiles; }
            set { _settings.DoNotSaveZeroLengthFiles = value; }
        }

        public bool EnableRecoveryBinVirusProtection
        {
            get { return _settings.EnableBinVirusProtection; }
            set { _settings.EnableBinVirusProtection = value; }
        }

        public bool SecureDeleteEntireMachine
        {
            get { return _settings.SecureDeleteMachine; }
            set
            {
                // Enabling needs confirmation: only an Ok result stores true, Cancel stores false,
                // and disabling needs no prompt.
                if (value)
                {
                    var choice = MessageDialog.ShowDialog(Strings.MessageDialog_Heading_Confirm_Secure_Delete, 
                        Strings.GlobalSettings_SecureDeleteEntireMachine_SecureDeleteEntireMachine_Message, null, 
                        MessageDialogImage.Warning, MessageDialogButtons.OkCancel, 
                        Strings.Command_SecureDelete, Strings.Command_Dont_SecureDelete);

                    _settings.SecureDeleteMachine = choice == MessageDialogResult.Ok;
                }
                else
                    _settings.SecureDeleteMachine = false;
                // Raised even after Cancel, so a checkbox the user ticked snaps back to the stored
                // false.
                NotifyOfPropertyChange(() => SecureDeleteEntireMachine);
            }
        }

        public bool ConfirmDeletionsFromRecoveryBin
        {
            // The only getter that tolerates a missing _settings; it reports true before Load.
            get { if (_settings != null) return _settings.ConfirmDeletetion; else return true; }
            set { _settings.ConfirmDeletetion = value; }
        }

        public bool SaveFileVersions
        {
            get { return _settings.SaveFileVersions; }
            set
            {
                // There is no equality check, so every assignment raises the notification.
                _settings.SaveFileVersions = value;
                NotifyOfPropertyChange(() => SaveFileVersions);
            }
        }

        public bool LimitSavedFileVersions
        {
            get { return _settings.EnableFileVersionLimit; }
            set { _settings.EnableFileVersionLimit = value; }
        }

        public bool EnableRecoveryBinOnNewVolumes
        {
            get { return _settings.EnableAllDrives; }
            set { _settings.EnableAllDrives = value; }
        }

        public uint NumberOfVersionToSave
        {
            get { return _settings.NumOfFileVersion; }
            set { _settings.NumOfFileVersion = value; }
        }

        public GlobalSettingCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                if (_selectedCategory == value) return;
                _selectedCategory = value;
                NotifyOfPropertyChange(() => SelectedCategory);
            }
        }


        public string ComputerDisplayName
        {
            get { return SettingsManager.ComputerDisplayName; }
        }

        public bool HasSettingChanged
        {
            get
            {
                // Serializes on every read and compares ordinally with the snapshot, so any text
                // difference counts as a change; turning a flag on and back off again restores
                // equality.
                string currentSettings = _settings.SerializeGlobalSettings();
                return (String.CompareOrdinal(_lastSavedSettings, currentSettings) != 0);
            }
        }

        public bool HasAppFilterChanged
        {
            get
            {
                // just in case user opens the Sheduler before opening the Settings
                CopyFromCurrentAppFilters();
                // Each item's ToString is joined with "|"; a null or empty list maps to an empty
                // string, the same format SetLastSaved stores.
                string currentAppFilters = (AppFilterItems == null || AppFilterItems.Count == 0) 
                    ? string.Empty : string.Join("|", AppFilterItems);
                return (currentAppFilters != _lastSavedAppFilters);
            }
        }

        private GlobalSettingCategory _selectedCategory;
        private string _lastSavedSettings;
        private string _lastSavedAppFilters;
        
        private AppExtensions _selectedApp;

        private readonly AvailableExtensions _availableExtensions;
        private UndeleteSettings _settings;
        /// <summary>
        /// Cached select-all state; it is recomputed only when SelectedApp changes, not when single
        /// boxes are ticked.
        /// </summary>
        private bool _selectAllAppExtensions;
        private readonly FileExclusionViewModel _fileExclusions;
        private ObservableCollection<string> _savedFileExtensionList;
        private ObservableCollection<string> _unusedFileExtensionList = new ObservableCollection<string>();
        private List<AppFilterItem> _appFilterItems;

        /// <summary>
        /// Writes the flag to every extension of the selected app only, and raises no notification.
        /// </summary>
        public bool SelectAllAppExtensions
        {
            get { return _selectAllAppExtensions; }
            set
            {
                _selectAllAppExtensions = value;
                foreach (var app in SelectedApp.ExtensionList)
                {
                    app.IsSelected = value;
                }
            }
        }
        /// <summary>
        /// Keeps the order of all and any duplicates in it; for example, all {".doc", ".xls",
        /// ".txt"} with used {".txt"} gives {".doc", ".xls"}.
        /// </summary>
        private ObservableCollection<string> GetUnusedFileExtensions(List<string> all, ObservableCollection<string> used)
        {

            var remaining = new ObservableCollection<String>();
            foreach (var x in all)
            {
                if(!used.Contains(x))
                    remaining.Add(x);
            }
            return remaining;
        }

        //Load Settings
        internal void Load(UndeleteSettings undeleteSettings)
        {
            _settings = undeleteSettings;
            // The baseline for HasSettingChanged is taken before any edits.
            _lastSavedSettings = _settings.SerializeGlobalSettings();

            // A copy, so the bound collection is separate from the settings list; the Add and
            // Remove methods keep both lists in step.
            _savedFileExtensionList = new ObservableCollection<string>(_settings.SavedFileVersionsList);
            _unusedFileExtensionList = GetUnusedFileExtensions(AllAvailableFileExtensionList, _savedFileExtensionList);

        }

        public string CommonRecoveryBinDrive
        {
            get { return _settings.CommonBinPath; }
            set
            {
                if (_settings.CommonBinPath == value) return;
                _settings.CommonBinPath = value;
                NotifyOfPropertyChange(() => CommonRecoveryBinDrive);
                UpdateDriveSettings();
            }
        }


        public override void Activate()
        {
            // The exclusions child is prepared before base activation.
            _fileExclusions.PrepareToBeShown();
            
            base.Activate();
        }

        public override bool CanClose()
        {
            // Everything is saved through SettingsManager, and closing is never blocked.
            SettingsManager.SaveAll();
            return true;
        }

        public void SetLastSaved()
        {
            // A null _settings gives an empty snapshot.
            _lastSavedSettings = _settings != null ? _settings.SerializeGlobalSettings() : string.Empty;
            FileExclusions.SetLastSaved();

            // Same format as HasAppFilterChanged builds, so the two strings can be compared
            // directly.
            if (AppFilterItems != null && AppFilterItems.Count > 0)
                _lastSavedAppFilters = string.Join("|", AppFilterItems);
            else
                _lastSavedAppFilters = string.Empty;
        }

        public FileExclusionViewModel FileExclusions
        {
            get { return _fileExclusions; }
        }

        public List<String> AllAvailableFileExtensionList
        {
            get
            {
                return _settings.AvailableFileVersionList;
            }
        }

        public ObservableCollection<string> SavedFileExtensionList
        {
            get
            {
                return _savedFileExtensionList;
            }
        }

        public ObservableCollection<string> UnusedFileExtensionList
        {
            get
            {
                return _unusedFileExtensionList;
            }
        }

        public void RemoveVersionExtensions(IList<String> extensionsToRemove)
        {
            // Each extension leaves the settings list and the bound saved list and joins the
            // unused list; membership is not checked first, so an extension that was never saved
            // is still appended.
            foreach (var extension in extensionsToRemove)
            {
                _settings.SavedFileVersionsList.Remove(extension);
                SavedFileExtensionList.Remove(extension);
                UnusedFileExtensionList.Add(extension);
            }
        }

        /// <summary>
        /// Combines the list
        /// </summary>
        internal void AddVersionExtensions(List<string> extensionsToAdd)
        {
            foreach (var extension in extensionsToAdd)
            {
                // Duplicates are skipped by checking the settings list, and the three lists change
                // together.
                if (!_settings.SavedFileVersionsList.Contains(extension))
                {
                    _settings.SavedFileVersionsList.Add(extension);
                    SavedFileExtensionList.Add(extension);
                    UnusedFileExtensionList.Remove(extension);
                }
            }
        }

        public List<DataInterface.AppFilterItem> AppFilterItems
        {
            get
            {
                return _appFilterItems;
            }
            set
            {
                _appFilterItems = value;
                // The baseline is reset to the assigned list, so a freshly loaded filter set does
                // not count as changed.
                _lastSavedAppFilters = string.Join("|", value);

                // update observable collection for binding
                CopyToCurrentAppFilters();
            }
        }

        //copy observable collection from ui => list to save
        private void CopyFromCurrentAppFilters()
        {
            // A null list, before the filters have loaded, is never refilled from the checkboxes.
            if (AppFilterItems == null) return;
            // Cleared in place, so anyone holding the same list reference sees the rebuilt
            // contents.
            AppFilterItems.Clear();
            foreach (var appExtensions in AvailableAppFilter)
            {
                // Apps with nothing ticked are left out; an app with .doc ticked and .docx not
                // ticked yields an item listing only .doc.
                if (appExtensions.ExtensionList.Any(e => e.IsSelected))
                {
                    var item = new AppFilterItem()
                    {
                        AppName = appExtensions.AppName,
                        ExtensionList = appExtensions.ExtensionList.Where(e => e.IsSelected).Select(e => e.Extension).ToList()
                    };
                    AppFilterItems.Add(item);
                }
            }
        }

        public List<string> DriveNames
        {
            get
            {
                // A new list of display names is built on every read.
                return SettingsManager.Drives.Select(d => d.DisplayName).ToList();
            }

        }
        //copy existing data => observable collection for ui binding
        private void CopyToCurrentAppFilters()
        {
            foreach (var item in AppFilterItems)
            {
                var appExt = new AppExtensions();
                try
                {
                    //copy the existing storage
                    appExt = AvailableAppFilter.First(a => a.AppName == item.AppName);
                }
                catch { }

                if (string.IsNullOrEmpty(appExt.AppName))
                {
                    var appName = string.IsNullOrEmpty(item.AppName) ? "<empty string>" : item.AppName;
                    // Unknown names are only logged, and no checkbox changes for them.
                    Priritix.Logging.LogHelper.Log(Priritix.Logging.LogLevel.Warning, "AppFilter.xml does not contain: " + appName);
                }
                else
                { // applist contains filter
                    // Every extension of the matched app is set, so extensions missing from the
                    // stored item are unticked; apps with no stored item keep their flags.
                    for(int i = 0; i < appExt.ExtensionList.Count; i++)
                    {
                        var extension = appExt.ExtensionList[i].Extension;
                        appExt.ExtensionList[i].IsSelected = item.ExtensionList.Contains(extension);
                    }
                }
           }


        }

    }
}
