using System;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Folder picker over the local file system. It has no file manager, so files never appear in
    /// the tree.
    /// </summary>
    public class FileSystemDirectoryBrowserViewModel : DirectorySelectionViewModel
    {
        public FileSystemDirectoryBrowserViewModel() 
            : base(UndeleteManager.GetInstance().RequestFileSystemVolumesManager, UndeleteManager.GetInstance().RequestFileSystemDirectoriesManager)
        {
        }

        #region Events
        /// <summary>
        /// Fired when a new folder is selected
        /// </summary>
        public event Action NewFolderSelected;
        #endregion

        #region Properties
        /// <summary>
        /// Normalized path of the selected node
        /// </summary>
        public String SelectedPath { get; set; }
        #endregion

        #region Public Interface
        /// <summary>
        /// Stores the path of the newly selected directory
        /// </summary>
        /// <param name="node">selected folder</param>
        public override void OnNewSelection(DirectorySelectionNodeViewModel node)
        {
            // A null selection is ignored and keeps the previous SelectedPath.
            if (node == null)
                return;

            string fullpath = node.FileSystemObject.FullPath;
            // Only the normalized form is kept. The file browser also stores the raw path.
            SelectedPath = FileNameHelper.NormalizePathName(fullpath);

            // Listeners are notified after SelectedPath is set, so they can read it.
            Priritix.Undelete.UI.Framework.Execute.OnUIThread(NewFolderSelected);
        }
        #endregion
    }
}
