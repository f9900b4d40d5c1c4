/*
 * Keeps the folder tree for browsing the recovery bin: a root list of local drives and network
 * shares, plus a table of expanded nodes keyed by full path. Expanding a node records it in that
 * table, and GetDirListingAsync sends its path to the shared concurrent request manager. The
 * manager's OnUpdatedData callback is moved to the UI thread, builds child nodes from the output
 * and merges them into the node if it is still open. Collapsing a node removes it and its
 * descendants from the table, so late listings for them are dropped. Selecting a node while the
 * parent searches by directory starts a deleted-file search on that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    public class RecoveryBinDirSelectionViewModel : DirectorySelectionViewModel
    {
        /// <summary>
        /// Parent screen, asked whether it is searching by directory and told to clear or start
        /// searches when the selection changes.
        /// </summary>
        private readonly RecoverFilesViewModel _parent;
        public bool HaveNetworkSharesBeenLoaded { get; set; }
        /// <summary>
        /// Taken from the UndeleteManager singleton. Every listing response for every path arrives
        /// through its OnUpdatedData event.
        /// </summary>
        private readonly RequestRecoveryBinDirConcurrently _requestDirectories;
        /// <summary>
        /// Expanded nodes keyed by FileSystemObject.FullPath, the same key used for listing
        /// requests. Only nodes in this table receive listing responses. Expanding the same path
        /// again replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, DirectorySelectionNodeViewModel> _dictOpenNodes;
        /// <summary>
        /// Stays null until the first call of IsMenuItemEnabled, then maps GetContextMenuItemKey
        /// strings to the menu items enabled for that kind of node.
        /// </summary>
        Dictionary<String, List<DirSelContextMenuItem>> _dictContextMenuEnabledInfo = null;
        


        /// <summary>
        /// Subscribes HandleNewDirectoryData in the constructor, so listings can arrive as soon as
        /// any request has been made.
        /// </summary>
        public RecoveryBinDirSelectionViewModel(RecoverFilesViewModel parentViewModel)
            : base(false)
        {
            _parent = parentViewModel;
            _requestDirectories = UndeleteManager.GetInstance().RequestRecoveryBinDirConcurrentlyManager;
            _dictOpenNodes = new Dictionary<string, DirectorySelectionNodeViewModel>();
            _requestDirectories.OnUpdatedData += HandleNewDirectoryData;
        }

        /// <summary>
        /// Runs its work on the UI thread because it reads the open-node table and changes tree
        /// children. The response's Key is the full path that GetDirListingAsync used as the
        /// request key.
        /// </summary>
        void HandleNewDirectoryData(object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
                {
                    string path = (string)e.Key;
                    DirectorySelectionNodeViewModel node;
                    // A response for a path that is no longer expanded, because it was collapsed
                    // or cleared, is discarded.
                    if (_dictOpenNodes.ContainsKey(path))
                        node = _dictOpenNodes[path];
                    else
                        return; // User has no longer expanded this node in the tree display; there's nothing more to do

                    var newChildren = new List<DirectorySelectionNodeViewModel>();
                    // Holds the manager's lock for this path while its output is enumerated. The
                    // child view models are built inside the lock, and the merge into the tree
                    // happens after it is released.
                    lock (_requestDirectories.Lock(path))
                    {
                        foreach (var childName in _requestDirectories.Output(path))
                        {
                            // The child path is the parent's full path joined with the returned
                            // name: "C:\Bin" and "Docs" give "C:\Bin\Docs". Each child is a folder
                            // with an empty computer name.
                            var newNodeVm = new FileSystemItemViewModel(FileSystemObjectType.Folder, Path.Combine(node.FileSystemObject.FullPath, childName.Name), true, "");
                            var childNode = new DirectorySelectionNodeViewModel(this, newNodeVm, node);
                            newChildren.Add(childNode);
                        }//rof
                    }
                    // Merges the new children into the node's existing children instead of
                    // replacing them wholesale.
                    node.MergeChildren(newChildren);
                });//end thread
        }

       

        /// <summary>
        /// Removes entries of the given type whose display name and computer no longer appear in
        /// the new list. Entries of other types are left alone, so the drive and share refreshes
        /// cannot remove each other's nodes. Returns true if anything was removed.
        /// </summary>
        private bool DeleteDeadVolumes(IEnumerable<FileSystemItem> newDrives, FileSystemObjectType type)
        {
            // A node of the given type is dead when no new item matches both its display name and
            // its computer. All() is true for an empty list, so an empty newDrives removes every
            // node of that type.
            var deadDrives = _drives.Where(drive => drive.FileSystemObject.NodeType == type && newDrives.All(newDrive => newDrive.Name != drive.DisplayName || newDrive.ComputerName != drive.ComputerName)).ToList();

            // The dead nodes were copied into a list first, so removing them does not change
            // _drives while it is being enumerated.
            for (int i = 0; i < deadDrives.Count; ++i)
                _drives.Remove(deadDrives[i]);

            return deadDrives.Count > 0;
        }

        /// <summary>
        /// Removes drives that are gone, then adds names not yet present. Unlike shares, a new
        /// volume is matched on display name alone, against nodes of every type. One property
        /// change is raised at the end if anything was added or removed.
        /// </summary>
        public void UpdateVolumes(List<FileSystemItem> newVolumes)
        {
            var changes = DeleteDeadVolumes(newVolumes, FileSystemObjectType.Drive);

            for (int i = 0; i < newVolumes.Count; ++i)
            {
                var item = newVolumes[i];

                if (!_drives.Any(drive=>drive.DisplayName == item.Name))
                {
                    InsertLocalVolume(item);
                    changes = true;
                }
            }//rof

            if (changes)
                NotifyOfPropertyChange(() => this.Drives);
        }


        /// <summary>
        /// Returns whether the tree changed. HaveNetworkSharesBeenLoaded is set even when the list
        /// is empty. Shares are matched on both name and computer, since the same share name can
        /// exist on several computers.
        /// </summary>
        public bool UpdateNetworkShares(List<FileSystemItem> items)
        {
            // Removal runs before the add loop, so the loop compares against the nodes that
            // survive.
            var changes = DeleteDeadVolumes(items, FileSystemObjectType.NetworkShare);

            for (int i = 0; i < items.Count; ++i)
            {
                var item = items[i];

                if (!_drives.Any(drive=> drive.DisplayName == item.Name && drive.ComputerName == item.ComputerName))
                {
                    var share = new FileSystemItemViewModel(FileSystemObjectType.NetworkShare, item.Name, item.IsConnected, item.ComputerName);
                    var viewItem = new DirectorySelectionNodeViewModel(this, share, null);
                    _drives.Add(viewItem);
                    changes = true;
                }
            }//rof
            
            HaveNetworkSharesBeenLoaded = true;
            if (changes)
                NotifyOfPropertyChange(() => this.Drives);
            return changes;
        }
        private void InsertLocalVolume(FileSystemItem item)
        {
            var volume = new FileSystemItemViewModel(FileSystemObjectType.Drive, item.Name, true, item.ComputerName);
            _drives.Add(new DirectorySelectionNodeViewModel(this, volume, null));
        }

        /// <summary>
        /// Clears both the local table of open nodes and the manager's state, so no pending listing
        /// can find a node afterwards.
        /// </summary>
        public override void OnClear()
        {
            _dictOpenNodes.Clear();
            _requestDirectories.Clear();
        }
        public override void OnNewSelection(DirectorySelectionNodeViewModel node)
        {
            // Selection only drives a search while the parent is in by-directory mode. In other
            // modes it has no effect here.
            if (_parent.IsSearchingByDirectory)
            {
                // Clearing the selection also clears the current results and the last search.
                if (node == null)
                {
                    _parent.ClearDeletedFiles();
                    _parent.ClearLastSearch();
                    return; 
                }
                // A disconnected share neither raises the folder-selected event nor starts a
                // search.
                if ((node.NodeType == FileSystemObjectType.NetworkShare) && (!node.IsConnected))
                    return; 

                // The filter leaves every criterion empty or default except the parent directory
                // and the computer, so the search returns all deleted files in that folder.
                var filter = new FilterInfo("", "", "", 0, false, "", false) { ParentDirectory = node.FileSystemObject.FullPath, ComputerName = node.ComputerName };
                RaiseFolderSelectedEvent(node);

                _parent.StartDeletedFileSearch(filter);
            }
        }

        /// <summary>
        /// Recursive: removes the node and every descendant that is a
        /// DirectorySelectionNodeViewModel, so no listing for the collapsed subtree is applied
        /// later.
        /// </summary>
        void RemoveNodeFromOpenNodesTable(DirectorySelectionNodeViewModel node)
        {
            _dictOpenNodes.Remove(node.FileSystemObject.FullPath);
            foreach (var c in node.Children)
                if (c != null && (c is DirectorySelectionNodeViewModel))
                    RemoveNodeFromOpenNodesTable((DirectorySelectionNodeViewModel)c);
        }

        public void RefreshOpenFolders()
        {
            // Works on a snapshot of the keys and checks each key again before use, so the table
            // can change during the loop without breaking the enumeration.
            foreach (var path in _dictOpenNodes.Keys.ToList())
                if (_dictOpenNodes.ContainsKey(path))
                    GetDirListingAsync(_dictOpenNodes[path]);
        }

        public override void OnNodeExpanded(DirectorySelectionNodeViewModel node)
        {
            // Assigning through the indexer adds the node or replaces an earlier node for the same
            // path.
            _dictOpenNodes[node.FileSystemObject.FullPath] = node;
        }

        public override void OnNodeCollapsed(DirectorySelectionNodeViewModel node)
        {
            RemoveNodeFromOpenNodesTable(node);
        }

        /// <summary>
        /// Finds the node by share name only and keeps the last match. It replaces that node with a
        /// fresh one built from the new connection state, added at the end of the list.
        /// </summary>
        public void OnReconnectNetworkShare(FileSystemItem share)
        {
            DirectorySelectionNodeViewModel oldNode = null;
            foreach (var drive in _drives)
                if (drive.DisplayName == share.Name)
                    oldNode = drive;

            if (oldNode == null)
                return;

            _drives.Remove(oldNode);
            _drives.Add(new DirectorySelectionNodeViewModel(this, new FileSystemItemViewModel(FileSystemObjectType.NetworkShare, share.Name, share.IsConnected, share.ComputerName), null));
        }
        /// <summary>
        /// Unlike reconnection, this matches both the share name and the computer.
        /// </summary>
        public void OnDisconnectShare(string computer, string share)
        {
            DirectorySelectionNodeViewModel oldNode = null;
            foreach (var drive in _drives)
                if (drive.DisplayName == share && (drive.ComputerName == computer))
                    oldNode = drive;

            if (oldNode == null)
                return;

            _drives.Remove(oldNode);
        }

        public void OnCreateNetworkShare(FileSystemItem share)
        {
            _drives.Add(new DirectorySelectionNodeViewModel(this, new FileSystemItemViewModel(FileSystemObjectType.NetworkShare, share.Name, share.IsConnected, share.ComputerName), null));
        }

        public override void GetDirListingAsync(DirectorySelectionNodeViewModel node)
        {
            // The node's full path is the request key, the same key HandleNewDirectoryData reads
            // back from the response.
            _requestDirectories.PerformRequest(node.FileSystemObject.FullPath, node.Path, node.ComputerName);
        }

        /// <summary>
        /// Builds a new list on each read from the root nodes whose IsRemoteShare is true.
        /// </summary>
        public List<FileSystemItemViewModel> NetworkShares
        {
            get
            {
                List<FileSystemItemViewModel> shares = new List<FileSystemItemViewModel>();
                foreach (var drive in _drives)
                    if (drive.IsRemoteShare)
                        shares.Add(drive.FileSystemObject);
                return shares;
            }
        }

        static string GetContextMenuItemKey(bool isOnNetworkShare, FileSystemObjectType type)
        {
            // The key is the location prefix plus the type name: (true, Folder) gives
            // "SHARED_Folder" and (false, Drive) gives "LOCAL_Drive".
            return ((isOnNetworkShare) ? "SHARED_" : "LOCAL_")  + type.ToString();
        }
        

        void InitContextMenuEnabledInfo()
        {
            // A local drive has an empty list, so no item is enabled for it. Any key missing from
            // the table, such as a local share, also enables nothing.
            _dictContextMenuEnabledInfo = new Dictionary<string, List<DirSelContextMenuItem>>()
           {
                {GetContextMenuItemKey(true,FileSystemObjectType.NetworkShare), new List<DirSelContextMenuItem> {DirSelContextMenuItem.DisconnectShare }},
                {GetContextMenuItemKey(false,FileSystemObjectType.Drive), new List<DirSelContextMenuItem> {  }},
                {GetContextMenuItemKey(false,FileSystemObjectType.Folder), new List<DirSelContextMenuItem> {DirSelContextMenuItem.RecoverFolder, DirSelContextMenuItem.DeleteFolder, DirSelContextMenuItem.ExcludeFolder }},
                {GetContextMenuItemKey(true,FileSystemObjectType.Folder), new List<DirSelContextMenuItem> {DirSelContextMenuItem.RecoverFolder, DirSelContextMenuItem.DeleteFolder }}
           };
        }

        public override bool IsMenuItemEnabled(DirSelContextMenuItem item, DirectorySelectionNodeViewModel node)
        {
            // For a disconnected node only ReconnectShare is enabled, decided before the table is
            // consulted.
            if (!node.IsConnected)
                return item == DirSelContextMenuItem.ReconnectShare;

            if (_dictContextMenuEnabledInfo == null)
                InitContextMenuEnabledInfo();

            string key = GetContextMenuItemKey(node.IsOnNetworkShare, node.NodeType);
            return (_dictContextMenuEnabledInfo != null && _dictContextMenuEnabledInfo.ContainsKey(key) && _dictContextMenuEnabledInfo[key].Contains(item));
        }
    }
}
