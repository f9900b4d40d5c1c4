/*
 * Builds the filter for a deleted-file search from the user's choices: a search location, a time
 * window, one of up to three application types and a filename pattern, or a search-all mode that
 * ignores the last three. Application names come from the top-document-types request that
 * PrepareToBeShown starts. They are sorted by file count on the UI thread and control the
 * visibility and labels of three application options. PopulateSearchLocationList rebuilds the
 * location list from local drives and connected shares, along with a share-to-computer map. The
 * Filter property reads all of this state and returns a FilterInfo.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IFilter))]
    public class FilterViewModel : DkScreen, IFilter
    {
        #region Member Variables
        /// <summary>
        /// Passed as the request argument in PrepareToBeShown, and used as the type string in
        /// Filter when no application is selected.
        /// </summary>
        private const string BLANK_APP_FILTER = "";
        readonly SettingsManager _settingsManager;
        readonly List<string> _applicationNames = new List<string>();
        readonly UndeleteManager _undeleteMgr;
        private NetworkShareState _shareState;
        Dictionary<string, string> _dictShareToComputer;
        private bool _isSearchLocationEnabled;
        /// <summary>
        /// Filter indexes both lists by (int)SelectedTimeFilter, so position i in each must
        /// describe the same choice and the enum's integer values must match these positions; for
        /// example, position 1 pairs the 24-hour label with SECONDS_IN_ONE_DAY, and position 0
        /// gives 0 seconds.
        /// </summary>
        static readonly List<string> _timeFilterValues = new List<string>() { Strings.Common_None, Strings.FilterView_Last_24_Hours , Strings.FilterView_Last_7_Days };   //Keep these in sync w/timeFilterInSeconds below
        static readonly List<ulong> _timeFilterInSeconds = new List<ulong>() { 0, AppConstants.SECONDS_IN_ONE_DAY, AppConstants.SECONDS_IN_ONE_WEEK };
        private ObservableCollection<string> _searchLocations = new ObservableCollection<string>();
        private bool _shouldSearchAll = true;
        private TimeFilterValue _timeFilter = TimeFilterValue.PastWeek;
        private ApplicationSelection _selectedApplication;
        private string _currentFilenameFilter = String.Empty;
        #endregion

        #region Public API

        public FilterViewModel()
        {
            _undeleteMgr = UndeleteManager.GetInstance();
            _settingsManager = (SettingsManager)Container.Get<ISettingsManager>();

            // The handler does its work through Execute.OnUIThread, so it does not matter which
            // thread raises the event.
            _undeleteMgr.RequestTopDocumentTypesManager.OnUpdatedData += UndeleteManager_OnUpdatedApplicationInfo;
        }

        public override void Activate()
        {
            // Cleared on each activation so a true value from an earlier showing is not read as a
            // new request.
            ShouldDoSearch = false;
            base.Activate();
        }

        public bool IsSearchLocationEnabled
        {
            get {                
                return _isSearchLocationEnabled;
            }
        }

        public ApplicationSelection SelectedApplication
		{
			get {
				return _selectedApplication;
			}
			set {
                // An equal value returns early and skips refreshing every bound property.
                if (value == _selectedApplication)
			        return;

                _selectedApplication = value;

                // All properties are notified rather than just this one, because
                // HasNonEmptyFilter, IsFilterButtonEnabled and Filter depend on the selection.
                NotifyAllPropertiesChange();
			}
		}

        public List<string> TimeFilterValues
        {
            get { return _timeFilterValues; }
        }

        public ObservableCollection<string> SearchLocations
        {
            get { return _searchLocations; }
        }

        public void RefreshOkayAndCancelButtons()
        {
            NotifyOfPropertyChange(() => this.IsFilterButtonEnabled);
        }

        public TimeFilterValue SelectedTimeFilter
		{
			get {
				return _timeFilter;
			}
			set {
                if (_timeFilter == value)
                    return;

                _timeFilter = value;
                RefreshOkayAndCancelButtons();
            }
		}

        public bool IsFilterButtonEnabled
        {
            // For example, a client build with no connected shares gets false here even with a
            // filename typed, because IsSearchLocationEnabled is false.
            get { return this.HasNonEmptyFilter && this.IsSearchLocationEnabled; }
        }

        public string FileNameFilter
		{
			get {
				return _currentFilenameFilter;
			}
			set {
                if (_currentFilenameFilter == value)
			        return;

                _currentFilenameFilter = value;

                RefreshOkayAndCancelButtons();
			}
		}

        public bool HasNonEmptyFilter
        {
            get
            {
                // Search-all mode counts as a filter by itself. Otherwise at least one of the time
                // window, the application or the filename must be set.
                if (ShouldSearchAll)
                    return true;

                return (SelectedTimeFilter != TimeFilterValue.None ||
                    SelectedApplication != ApplicationSelection.None ||
                    !String.IsNullOrEmpty(_currentFilenameFilter));
            }
        }
        #endregion


        void UndeleteManager_OnUpdatedApplicationInfo(object sender, UndeleteRequestResponseArgs e)
        {
            // The work runs on the UI thread because _applicationNames backs bound properties and
            // is also read by Filter.
            Execute.OnUIThread(() =>
            {
                // The names are cleared only when the response carries new content; otherwise the
                // output below is appended after the names already held.
                if (e.HasNewContent)
                    _applicationNames.Clear();

                // order the document info objects by num files
                List<DocumentTypeInfo> docInfoList = new List<DocumentTypeInfo>();

                // Output is copied while holding the manager's lock, so the sort and the loop that
                // follow work on a snapshot outside the lock.
                lock (_undeleteMgr.RequestTopDocumentTypesManager.Lock)
                {
                    foreach (DocumentTypeInfo docInfo in _undeleteMgr.RequestTopDocumentTypesManager.Output)
                    {
                        docInfoList.Add(docInfo);
                    }
                }
                // Sorted by descending NumFiles, so the application with the most files becomes
                // ApplicationName1, which Filter reaches through SelectedApplication value 1.
                docInfoList = docInfoList.OrderByDescending(x => x.NumFiles).ToList();

                // save the non-empty app names
                foreach (DocumentTypeInfo docInfo in docInfoList)
                {
                    _applicationNames.Add(docInfo.ApplicationName);
                }

                // Properties are notified only on the last call, so earlier batches do not refresh
                // the application options.
                if (e.LastCall)
                {
                    NotifyAllPropertiesChange();
                }
            });
        }

        public void PopulateSearchLocationList(List<FileSystemItemViewModel> inputShares)
        {
            // Null input leaves the location list, the share map and the share state unchanged.
            if (inputShares == null)
                return;

            // Create a list for all connected shares
            List<FileSystemItemViewModel> sharesList = new List<FileSystemItemViewModel>();
            foreach (FileSystemItemViewModel share in inputShares)
            {
                if (share.IsConnected) // we should always call GroupManager.UpdateList() first, so this will not be null
                {
                    sharesList.Add(share);
                }                
            }

            // Create our sorted list (all local) + (alphabetized drive list w/computer name) + (alphabetized share list w/computer name)
            List<string> newList = new List<string>();
            // The map is rebuilt on each call so shares that are gone no longer resolve to a
            // computer name.
            _dictShareToComputer = new Dictionary<string, string>();
            // Only non-client builds list local drives: first the all-local-drives entry, then
            // each drive's display name in the order the settings hold them.
            if (false == _undeleteMgr.ProductData.IsClient)
            {
                newList.Add(Strings.FilterView_All_local_drives);
                newList.AddRange(_settingsManager.Drives.Select(drive => drive.DisplayName));
            }

            foreach (FileSystemItemViewModel share in sharesList)
            {
                newList.Add(share.DisplayName);
                // The indexer assignment means two shares with the same display name keep the
                // later computer name instead of throwing.
                _dictShareToComputer[share.DisplayName] = share.ComputerName;
            }

            // Remove entries that no long exist
            List<string> toRemove = new List<string>(); // don't remove in foreach below, causes invalid op exception
            // Stale entries are removed and missing ones appended, so the collection is updated in
            // place. Entries present in both lists keep their relative order, but new entries go
            // to the end; for example, a newly connected share appears after shares that were
            // already listed, even if newList places it earlier.
            foreach (string currentEntry in _searchLocations)
            {
                if (false == newList.Contains(currentEntry))
                    toRemove.Add(currentEntry);
            }
            foreach (string entryToRemove in toRemove)
            {
                _searchLocations.Remove(entryToRemove);
            }

            // Add entries that do not exist yet (the ones that do exist w/same name do not change anyway)
            foreach (string entry in newList)
            {
                if (false == _searchLocations.Contains(entry))
                    _searchLocations.Add(entry);
            }

            _shareState = (sharesList.Count > 0) ? NetworkShareState.Normal : NetworkShareState.NoShares;

            if (_shareState == NetworkShareState.NoShares && _undeleteMgr.ProductData.IsClient)
            {
                // The placeholder is added after the sync, so on the next call it is not in
                // newList and is removed again.
                _searchLocations.Add(Strings.FilterView_No_shares); // we don't update the share list if none exist, make sure they're aware of this
            }
            // For example, a client with shares gets Normal and true, a client without shares gets
            // NoShares and false, and a non-client without shares gets true because drives are
            // listed.
            _isSearchLocationEnabled =  (_shareState == NetworkShareState.Normal) || // there are shares OR we're not client version = only drives to choose from
                (_shareState == NetworkShareState.NoShares && !_undeleteMgr.ProductData.IsClient); // we're not client = there are drives to choose

            NotifyOfPropertyChange(() => this.IsLoadingNetworkShares);
            NotifyOfPropertyChange(() => this.IsFilterButtonEnabled);
            NotifyOfPropertyChange(() => this.IsSearchLocationEnabled);
        }

        public bool IsLoadingNetworkShares
        {
            get { return _shareState == NetworkShareState.Loading; }
        }

        public void PrepareToBeShown(bool isClient)
        {
            // Points at the first location entry; on non-client builds, once the list is
            // populated, that entry is all local drives.
            SelectedSearchLocationIndex = 0;

            // Set through the property setter, so if search-all was off, every bound property
            // refreshes.
            ShouldSearchAll = true;

            if (false == isClient)
            {
                // Only non-client builds request application types. On clients, _applicationNames
                // keeps its current contents, and the options stay hidden while it is empty.
                _undeleteMgr.RequestTopDocumentTypesManager.PerformRequest(BLANK_APP_FILTER);
            }
        }

        private string GetNthApplicationaName(int n)
        {
            // An out-of-range index yields an empty string, so the label template still formats
            // when fewer than three names exist.
            if (n >= _applicationNames.Count)
                return string.Empty;

            return _applicationNames[n];
        }

        public bool IsApplicationFilterVisible
        {
            get { return _applicationNames != null && _applicationNames.Count > 0; }
        }

        public bool IsApp1Visible
        {
            get { return _applicationNames.Count >= 1; }
        }

        public bool IsApp2Visible
        {
            get { return _applicationNames.Count >= 2; }
        }

        public bool IsApp3Visible
        {
            get { return _applicationNames.Count >= 3; }
        }


        public string ApplicationName1
        {
            get { return string.Format(Strings.FilterView_ApplicationDocument_Template, GetNthApplicationaName(0)); }
        }

        public string ApplicationName2
        {
            get { return string.Format(Strings.FilterView_ApplicationDocument_Template, GetNthApplicationaName(1)); }
        }

        public string ApplicationName3
        {
            get { return string.Format(Strings.FilterView_ApplicationDocument_Template, GetNthApplicationaName(2)); }
        }


        public bool ShouldDoSearch { get; set; }


        public bool ShouldSearchAll
        {
            get { return _shouldSearchAll; }
            set
            {
                if (value == _shouldSearchAll)
                    return;

                _shouldSearchAll = value;
                NotifyAllPropertiesChange();
            }
        }

        public int SelectedSearchLocationIndex { get; set; }

        public FilterInfo Filter
        {
            get
            {
                // PopulateSearchLocationList must first have run with non-null input, both to fill
                // the list and to create the share map read below. An index outside the list
                // throws here.
                string searchLoc = _searchLocations[SelectedSearchLocationIndex];

                // A listed share resolves to its own computer. All local drives or a single drive
                // resolve to an empty name when connected to the local computer, and otherwise to
                // the settings' computer name.
                string locationComputerName = (searchLoc != Strings.FilterView_All_local_drives && _dictShareToComputer.ContainsKey(searchLoc)) ?
                    _dictShareToComputer[searchLoc] : // network share
                    (_settingsManager.IsConnectedToLocalComputer) ? 
                        String.Empty : // local computer
                        _settingsManager.ComputerName; // climsg to drives only, must specify non-empty (which is computername)
                // The location is the entry text for a share or drive, and empty for all local
                // drives.
                string locationString = (searchLoc != Strings.FilterView_All_local_drives) ?
                    searchLoc : // network share  or drive
                    String.Empty; // local, returns
                if (_shouldSearchAll)
                {
                    bool searchingAllLocalDrives = (searchLoc == Strings.FilterView_All_local_drives);
                    // Search-all sends an empty type, an empty filename and 0 seconds, so only the
                    // location fields narrow the search.
                    return new FilterInfo(String.Empty, String.Empty, locationString, 0, 
                        searchingAllLocalDrives, 
                        locationComputerName, true);
                }

                // Get app filter string
                string typeAsString;
                if (SelectedApplication != ApplicationSelection.None)
                {
                    // SelectedApplication value n reads the nth most frequent name; for example,
                    // value 2 reads _applicationNames[1]. It throws if fewer names than n are
                    // held.
                    typeAsString = _applicationNames[(int)SelectedApplication - 1];
                }
                else
                {
                    typeAsString = BLANK_APP_FILTER;
                }

                // Get filename filter
                string patternedFileNameToSearch = FileNameHelper.GetFilenameWithPattern(_currentFilenameFilter);

                // Get time filter
                ulong modifiedInThePastXSeconds = _timeFilterInSeconds[(int)SelectedTimeFilter];

                return new FilterInfo(typeAsString, patternedFileNameToSearch, 
                    locationString, modifiedInThePastXSeconds, 
                    searchLoc == Strings.FilterView_All_local_drives, locationComputerName, true);
            }
        }
    }
}
