/*
 * Lets the user pick a target folder when restoring files to another location. PrepareToBeShown
 * clears the previous choice and the tree, stores the restore callback, and requests volumes for
 * the given computer name so the tree can show that machine's drives. DoRestoreFiles later passes
 * the chosen directory to the stored callback. Each showing must call PrepareToBeShown first, or
 * an older callback would still be used.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(IFindDirectory))]
    public class FindDirectoryViewModel : DkScreen, IFindDirectory
    {
        #region Member Variables

        private FileSystemDirSelectionViewModel _treeViewModel;
        private string _selectedDirectory;
        private RestoreToAnotherLocationCallback _doRestore;
        #endregion

        #region Public API

        public FindDirectoryViewModel()
        {
            _treeViewModel = new FileSystemDirSelectionViewModel(this);
        }

        public string SelectedDirectory
        {
            get { return _selectedDirectory; }
            set
            {
                _selectedDirectory = value;
            }
        }

        public FileSystemDirSelectionViewModel DirectorySelection
        {
            get { return _treeViewModel; }
        }


        public void PrepareToBeShown(String computerName, RestoreToAnotherLocationCallback doRestore)
        {
            _selectedDirectory = "";
            _treeViewModel.Clear();
            _doRestore = doRestore;

            // for network copies/moves (via drag and drop) we will give it remote computer name
            UndeleteManager.GetInstance().RequestFileSystemVolumesManager.PerformRequest(computerName);
        }

        public void DoRestoreFiles()
        {
            // Nothing happens unless a directory has been chosen since PrepareToBeShown reset it
            // to empty and a callback was supplied.
            if (_selectedDirectory != "" && _doRestore != null)
            {
                _doRestore(_selectedDirectory);
            }
        }
        #endregion
    }
}
