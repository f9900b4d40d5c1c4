/*
 * Lets the user pick a directory from the file system. The base selector is fed by the
 * UndeleteManager singleton's volume and directory request managers. Each non-null selection
 * writes its path into the owning FindDirectoryViewModel and then raises the folder-selected
 * event.
 */
using Priritix.Undelete.UI.DataInterface;

namespace Priritix.Undelete.UI.ViewModels
{
    public class FileSystemDirSelectionViewModel : DirectorySelectionViewModel
    {
        private readonly FindDirectoryViewModel _parent;

        public FileSystemDirSelectionViewModel(FindDirectoryViewModel parentViewModel) : base(UndeleteManager.GetInstance().RequestFileSystemVolumesManager, UndeleteManager.GetInstance().RequestFileSystemDirectoriesManager, true)
        {
            _parent = parentViewModel;
        }

        public override void OnNewSelection(DirectorySelectionNodeViewModel node)
        {
            if (node == null)
            {
                return;
            }

            // The parent's SelectedDirectory is updated before the event fires, so handlers of the
            // event already see the new path.
            _parent.SelectedDirectory = node.Path;
            RaiseFolderSelectedEvent(node);
        }
    }
}
