namespace Priritix.Undelete.UI.ViewModels
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Utils;

    public class DigDeeperResultsChildViewModel : ChildScreen
    {
        //Ctor
        public DigDeeperResultsChildViewModel(DigDeeperResultsViewModel parent) : base(parent)
        {
        }
    }

    [Export(typeof(IDigDeeperResults))]

    public sealed class DigDeeperResultsViewModel : DeletedFilesScreenViewModelBase<FreeSpaceFilter, object>, IDigDeeperResults
    {
        private FreeSpaceFilter _lastFilter = null;
        private bool _hasCompletedSearch = false;

        public DigDeeperResultsViewModel()
            :base(UndeleteManager.GetInstance().RequestDeletedFilesFromFreeSpaceConcurrentlyManager)
        {
            _restoreFilesQueue = new RestoreFromFreeSpaceQueue(this);

            IsRestoreToOriginalLocationVisible = false;

            ChildScreen = new DigDeeperResultsChildViewModel(this);
        }

        public override bool IsNetworkShareSelected()
        {
            // Results always come from the local drive being searched, even when the folder is on
            // a network drive, because the files found are cached copies.
            return false; // all files found are on the local drive being searched, even if looking in network drive, we get cached version off the server
        }


        public void DoDigDeeper()
        {
            IWindowManager wndManager = Container.Get<IWindowManager>();

            IDigDeeperCriteria startDialog = Container.Get<IDigDeeperCriteria>();

            DigDeeperCriteriaViewModel vm = (DigDeeperCriteriaViewModel)startDialog;
            vm.PrepareToBeShown();

            wndManager.ShowDialog(vm);

            // DoSearch is set only when the dialog is confirmed. A canceled dialog keeps the
            // previous filter and results.
            if (vm.DoSearch)
            {
                _lastFilter = new FreeSpaceFilter(vm.FolderToSearch, vm.PatternedFileNameToSearch, vm.IncludeSubFolders);
                StartDeletedFileSearch(_lastFilter);
            }
        }

        public override void OnReactivation()
        {
            // A new search dialog opens only when no search is running, so reactivating during a
            // search leaves it alone.
            if (false == IsProcessingSearch)
            {
                // tried to use incompatible thread to do this from TaskbarIcon, instead, always use the search option dialog
                DoDigDeeper();
            }
        }

        public override void HandleChangedComputer()
        {
            // we're not going to delete connections here because our Dig Deeper search is now pinned on the network lassoing to keep it from being vacated while we're using it
        }




        public override void UpdateStatus()
        {
            // The status line is shared between screens, so an inactive screen must not overwrite
            // it.
            if (false == IsActive) // buttons won't show if don't test here, it interferes w/someone else's data
                return;
            // Line 1: Number of files found
            string lineOne = NumberOfDeletedFiles >= AppConstants.MAXIMUM_DELETED_FILES_COUNT ? string.Format(Strings.StatusLine_LimitMessage, AppConstants.MAXIMUM_DELETED_FILES_COUNT) :
                String.Format(Strings.Status_Files, NumberOfDeletedFiles);

            // Line 2: The Filter
            String lineTwo = null;
            if (null != _lastFilter)
            {
                string filterText = _lastFilter.ToString();
                if (filterText.Length > 0)
                {
                    lineTwo = _lastFilter.ToString();
                }
            }

            SetStatusLine(lineOne, lineTwo);
        }

        public override void OnStartDeletedFileSearch()
        {
            IsProcessingSearch = true;
            UpdateStatus();
        }

        public override void OnDeletedFileSearchComplete()
        {
            IsProcessingSearch = false;
            _hasCompletedSearch = true;
        }

        public override void AfterActivate()
        {
            // The dialog opens automatically on activation until a first search has finished.
            if (false == _hasCompletedSearch)
            {
                DoDigDeeper();
            }

            base.AfterActivate();
        }

        public override void CancelScreenSpecificOperations()
        { 
            // cancel restore	
            if (_restoreFilesQueue.IsRestoringFiles)
            {
                _restoreFilesQueue.Cancel();
            }
        }

        public override void OnRestoreOperationStart()
        {
            Shell.RefreshMainMenu();
        }

        protected override bool IsIdleAux()
        {
            return true;
        }

        public override void OnRestoreOperationComplete(String source)
        {
            //the source here is not what the receiver expects
            Shell.RefreshMainMenu();
        }

        public override string GetRestoreOrDeleteSource()
        {
            // This screen has no restore source to report, so an empty string is returned.
            return ""; // doesn't need it here until 8.25, currently only do searching of all network cachd files
        }
    }
}
