using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;
using System;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Works like the folder browser but also lists files. Any node can be selected, whether a file
    /// or a folder.
    /// </summary>
    public class FileSystemFileBrowserViewModel : DirectorySelectionViewModel
    {
        public FileSystemFileBrowserViewModel()
            : base(UndeleteManager.GetInstance().RequestFileSystemVolumesManager, UndeleteManager.GetInstance().RequestFileSystemDirectoriesManager, UndeleteManager.GetInstance().RequestFileSystemFilesManager)
        {
        }

        #region Events
        /// <summary>
        /// Fired when a new item is selected
        /// </summary>
        public event Action NewFolderSelected;
        #endregion

        #region Properties
        /// <summary>
        /// Normalized path of the selected node
        /// </summary>
        public String SelectedPath { get; set; }

        /// <summary>
        /// Full path of the selected node
        /// </summary>
        public String SelectedFullPath { get; set; }
        #endregion

        #region Public Interface
        /// <summary>
        /// Stores the paths of the newly selected item
        /// </summary>
        /// <param name="node">selected item</param>
        public override void OnNewSelection(DirectorySelectionNodeViewModel node)
        {
            if (node == null)
                return;

            string fullpath = node.FileSystemObject.FullPath;
            SelectedPath = FileNameHelper.NormalizePathName(fullpath);
            // Both forms are kept: the normalized path and the path exactly as the node holds it.
            SelectedFullPath = fullpath;

            // Despite its name, NewFolderSelected also fires for files, and only after both paths
            // are set.
            Execute.OnUIThread(NewFolderSelected);
        }
        #endregion
    }
}
