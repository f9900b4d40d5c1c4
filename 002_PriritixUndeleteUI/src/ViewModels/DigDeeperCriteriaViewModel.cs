/*
 * Holds the criteria a user enters before a free-space search: a folder picked in a directory
 * tree, a filename, and whether subfolders are included. PrepareToBeShown resets the fields
 * through Clear and then requests file system volumes with an empty string argument. A caller
 * reads FolderToSearch, PatternedFileNameToSearch and IncludeSubFolders once DoSearch is true.
 * DoSearch is set back to false in Clear and on Activate, so a true value left from an earlier
 * showing does not carry over.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using System;
    using System.ComponentModel.Composition;
    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Utils;

    [Export(typeof(IDigDeeperCriteria))]
    public class DigDeeperCriteriaViewModel : DkScreen, IDigDeeperCriteria
    {
        #region Member Variables

        readonly UndeleteManager _undeleteMgr;
        readonly FileSystemDirectoryBrowserViewModel _treeViewModel;

        public bool DoSearch { get; set; }
        #endregion

        #region Public API

        public DigDeeperCriteriaViewModel()
        {
            _treeViewModel = new FileSystemDirectoryBrowserViewModel();
            // Subscribing keeps CanSearch in step with the tree; without it, anything bound to
            // CanSearch would not re-evaluate after a folder is picked.
            _treeViewModel.NewFolderSelected += _treeViewModel_NewFolderSelected;

            _undeleteMgr = UndeleteManager.GetInstance();
        }

        public void Clear()
        {
            DoSearch = false;
            IncludeSubFolders = true;
            FileNameToSearch = string.Empty;
        }

        public override void Activate()
        {
            DoSearch = false;
            base.Activate();
        }

        public DirectorySelectionViewModel DirectorySelection
        {
            get { return _treeViewModel; }
        }

        public void PrepareToBeShown()
        {
            Clear();

            _undeleteMgr.RequestFileSystemVolumesManager.PerformRequest(String.Empty);
	    }

        public bool IncludeSubFolders { get; set; }

        public string FileNameToSearch { get; set; }

        public string FolderToSearch
        {
            get
            {
                return _treeViewModel.SelectedPath;
            }
        }

        public string PatternedFileNameToSearch
        {
            get { return FileNameHelper.GetFilenameWithPattern(this.FileNameToSearch); }
        }

        public bool CanSearch
        {
            get {
                // Only a selected folder is required, so an empty filename still allows a search.
                return !String.IsNullOrEmpty(FolderToSearch);
            }
        }

        private void _treeViewModel_NewFolderSelected()
        {
            NotifyOfPropertyChange(() => this.CanSearch);
        }
        #endregion
    }
}
