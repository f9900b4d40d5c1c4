using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Base for tree views over drives, folders and files. Derived classes decide what a selection
    /// means through OnNewSelection. Any of the three managers may be null. A null manager's
    /// handler is never subscribed, and GetDirListingAsync does nothing without a directory
    /// manager.
    /// </summary>
    public abstract class DirectorySelectionViewModel : ViewModelBase
    {
        private readonly bool _useLazyLoad;
        protected ObservableCollection<DirectorySelectionNodeViewModel> _drives;

        /// <summary>
        /// Volume (aka Drive) manager
        /// </summary>
        private readonly UndeleteRequestBase<Object, FileSystemItem> _volumeManager;

        /// <summary>
        /// Folder contents manager
        /// </summary>
        private readonly UndeleteRequestBase<String, FileSystemItem> _directoryManager;

        /// <summary>
        /// File listing manager
        /// </summary>
        private readonly UndeleteRequestBase<String, FileSystemItem> _fileManager;
        
        // keep track of node to put result into the correct list of children
        private DirectorySelectionNodeViewModel _currentNode;
        
        ///<summary>
        /// Fired when a folder is selected
        /// </summary>
        public event Action<DirectorySelectionNodeViewModel> FolderSelected;

        /// <summary>
        /// Fired when the drives are loaded
        /// </summary>
        public event Action<ObservableCollection<DirectorySelectionNodeViewModel>> DrivesLoaded;

        /// <summary>
        /// With no managers nothing is loaded automatically. Drives can still be added through
        /// InsertLocalVolumes.
        /// </summary>
        public DirectorySelectionViewModel(bool useLazyLoad = true) : this(null, null, null, useLazyLoad)
        {
        }

        /// <summary>
        /// Without a file manager, only folders are listed as children.
        /// </summary>
        public DirectorySelectionViewModel(UndeleteRequestBase<Object, FileSystemItem> volumeManager, UndeleteRequestBase<String, FileSystemItem> directoryManager, bool useLazyLoad = true)
            : this(volumeManager, directoryManager, null, useLazyLoad)
        {
        }

        public DirectorySelectionViewModel(UndeleteRequestBase<Object, FileSystemItem> volumeManager, UndeleteRequestBase<String, FileSystemItem> directoryManager, UndeleteRequestBase<String, FileSystemItem> fileManager, bool useLazyLoad = true)
        {
            _useLazyLoad = useLazyLoad;
            _drives = new ObservableCollection<DirectorySelectionNodeViewModel>();

            _volumeManager = volumeManager;
            _directoryManager = directoryManager;
            _fileManager = fileManager;

            // Handlers are subscribed here and never removed, so each manager holds a reference to
            // this view model for as long as the manager lives.
            if (_volumeManager != null)
                _volumeManager.OnUpdatedData += UndeleteManager_OnVolumesChanged;
            
            if (_directoryManager != null)
                _directoryManager.OnUpdatedData += UndeleteManager_OnDirectoriesChanged;

            if (_fileManager != null)
                _fileManager.OnUpdatedData += UndeleteManager_OnFilesChanged;
        }

        public abstract void OnNewSelection(DirectorySelectionNodeViewModel node);
        
        #region Lazy Loading
        
        /// <summary>
        /// Files are leaves, and so are network shares that are not connected. A connected share
        /// can be expanded.
        /// </summary>
        public Boolean IsLeafType(FileSystemItemViewModel item)
        {
            return item.NodeType == FileSystemObjectType.File ||
                (item.NodeType == FileSystemObjectType.NetworkShare && !item.IsConnected);
        }

        public Boolean UseLazyLoad
        {
            get{ return _useLazyLoad;}
        }
        
        #endregion
        
        #region Property Bound to Xaml Interface
        /// <summary>
        /// Property that View binds to which brings list of child objects
        /// </summary>
        public ObservableCollection<DirectorySelectionNodeViewModel> Drives
        {
            get { return _drives; }
        }
        
        /// <summary>
        /// Clear out drives
        /// </summary>
        public void Clear()
        {
            // Drives are cleared before OnClear runs, so overrides always see an empty list.
            _drives.Clear();       
            OnClear();
        }
        
        public virtual void OnClear() {}

        /// <summary>
        /// Each volume becomes a top-level drive node with no parent. The list is appended to,
        /// never replaced.
        /// </summary>
        public void InsertLocalVolumes(List<FileSystemItem> volumes)
        {
            foreach (var volume in volumes)
                _drives.Add(new DirectorySelectionNodeViewModel(this, new FileSystemItemViewModel(FileSystemObjectType.Drive, volume.Name, true, volume.ComputerName), null));
        }

        /// <summary>
        /// Handles volumes manager's OnUpdatedData event
        /// </summary>
        private void UndeleteManager_OnVolumesChanged(Object sender, UndeleteRequestResponseArgs e)
        {
            //does work on volume manager
            Execute.OnUIThread(() =>
                               {
                                   // Clearing first makes a repeated volume update replace the
                                   // drive list instead of duplicating it.
                                   _drives.Clear();

                                   // Output belongs to the manager and is read only under its
                                   // lock.
                                   lock (_volumeManager.Lock)
                                   {
                                       InsertLocalVolumes(_volumeManager.Output);
                                   }
                               });

            //notify clients
            RaisedDrivesLoadedEvent();
        }

        /// <summary>
        /// Handles directory manager's OnUpdatedData event
        /// </summary>
        private void UndeleteManager_OnDirectoriesChanged(Object sender, UndeleteRequestResponseArgs e)
        {
            // Results go into _currentNode, the node of the most recent GetDirListingAsync call.
            // If a newer request has started, they land under that newer node.
            Execute.OnUIThread(() =>                                
                               {
                                   // No listing has been requested yet, so there is no node to
                                   // fill.
                                   if (_currentNode == null) return;

                                   // The folders (and the placeholder) are replaced only when the
                                   // response carries new content, otherwise the folders are
                                   // appended. Files are left to the file handler, whose response
                                   // may have arrived first.
                                   if (e.HasNewContent) 
                                      foreach (var child in _currentNode.Children.Where(c => c == null || !((DirectorySelectionNodeViewModel)c).IsFile).ToList())
                                         _currentNode.Children.Remove(child);

                                   lock (_directoryManager.Lock)
                                   {
                                       foreach (var dir in _directoryManager.Output)
                                       {
                                           // A child path is the parent's full path plus the item
                                           // name, e.g. "C:\" and "Data" give "C:\Data". Children
                                           // get an empty computer name.
                                           var dirviewmodel = new FileSystemItemViewModel(FileSystemObjectType.Folder, Path.Combine(_currentNode.FileSystemObject.FullPath, dir.Name), true, "");
                                           _currentNode.Children.Add(new DirectorySelectionNodeViewModel(this, dirviewmodel, _currentNode));
                                       }
                                   }        
                               });
        }

        /// <summary>
        /// Handles file manager's OnUpdatedData event
        /// </summary>
        private void UndeleteManager_OnFilesChanged(Object sender, UndeleteRequestResponseArgs e)
        {
            Execute.OnUIThread(() =>
                               {
                                   // Files are replaced only when the response carries new
                                   // content, otherwise they are appended. Folders are left to the
                                   // directory handler.
                                   if (_currentNode == null) return;

                                   if (e.HasNewContent)
                                      foreach (var child in _currentNode.Children.Where(c => c != null && ((DirectorySelectionNodeViewModel)c).IsFile).ToList())
                                         _currentNode.Children.Remove(child);

                                   lock (_fileManager.Lock)
                                   {
                                       foreach (var item in _fileManager.Output)
                                       {
                                           var fileviewmodel = new FileSystemItemViewModel(FileSystemObjectType.File, Path.Combine(_currentNode.FileSystemObject.FullPath, item.Name), true, "");
                                           _currentNode.Children.Add(new DirectorySelectionNodeViewModel(this, fileviewmodel, _currentNode));
                                       }
                                   }        
                               });
        }

        protected void RaisedDrivesLoadedEvent()
        {
            if (DrivesLoaded != null)
            {
                // Subscribers receive the live drive collection, not a copy.
                Execute.OnUIThread(() => DrivesLoaded.Invoke(_drives));
                }
            }

        protected void RaiseFolderSelectedEvent(DirectorySelectionNodeViewModel node)
        {
            if (FolderSelected != null)
                {
                Execute.OnUIThread(() => FolderSelected.Invoke(node));
                }
            }

        #endregion
        
        #region Data Gathering Methods

        /// <summary>
        /// The node whose listing was requested last. It is null until the first request.
        /// </summary>
        public DirectorySelectionNodeViewModel CurrentNode
        {
            get { return _currentNode; }
        }

        /// <summary>
        /// Request data gathering, using results of request to repopulate child items list
        /// </summary>
        /// <param name="node">node in question</param>
        public virtual void GetDirListingAsync(DirectorySelectionNodeViewModel node)
        {
            // A null node, or a missing directory manager, is ignored and leaves the current node
            // unchanged.
            if (_directoryManager == null || node == null) return;

            // Set before the requests are made, so the response handlers know which node to fill.
            _currentNode = node;
            _directoryManager.PerformRequest(node.Path, node.ComputerName);
            // The file request uses the same path and computer name as the folder request.
            if (_fileManager != null)
                _fileManager.PerformRequest(node.Path, node.ComputerName);
        }

        #endregion
        
        #region User Interface Events
        /// <summary>
        /// Informs owner someone clicked on any new node, the owner is free to do what they feeel necessary with this information
        /// </summary>
        /// <param name="node"></param>
        public virtual void OnNodeExpanded(DirectorySelectionNodeViewModel node)
        {
        }

        /// <summary>
        /// Informs owner someone clicked on any new node, the owner is free to do what they feeel necessary with this information
        /// </summary>
        /// <param name="node"></param>
        public virtual void OnNodeCollapsed(DirectorySelectionNodeViewModel node)
        {
        }
        
        /// <summary>
        /// Custom menu items - If derived class supports, item is enabled.
        /// </summary>
        /// <param name="item">Item in question</param>
        /// <param name="node">Selected tree view node</param>
        /// <returns></returns>
        public virtual Boolean IsMenuItemEnabled(DirSelContextMenuItem item, DirectorySelectionNodeViewModel node)
        {
            // By default every menu item is enabled for folders that are not drives, whatever the
            // item.
            return (node.IsFolder && !node.IsDrive);
        }

        public void RemoveVolume(DirectorySelectionNodeViewModel volume)
        {
            // A node that is not in the list is ignored.
            _drives.Remove(volume);
        }
        #endregion
        
        #region Debug Tracking
        public string DebugInfo
        {
            get
            {
                // DebugInfo always returns an empty string.
                return String.Empty;
            }
        }
        #endregion
    }
}
