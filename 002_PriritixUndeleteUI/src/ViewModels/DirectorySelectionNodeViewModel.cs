/*
 * Models one node of a directory-picker tree: it wraps a file-system item and hands loading,
 * expansion handling and context-menu state to the owning DirectorySelectionViewModel. Whether a
 * node can have children is decided at construction by asking the owner whether the item is a
 * leaf; loading children asks the owner for a listing, whose results are added through
 * MergeChildren. A child copies its parent's non-empty computer name onto its item, so a branch
 * keeps pointing at the same machine. Nodes compare by ordinal path and describe themselves for
 * accessibility as drive, folder or file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.ViewModels
{
   public class DirectorySelectionNodeViewModel : BaseTreeViewItemViewModel
   {
      /// <summary>
      /// Owning view model; every behaviour beyond the wrapped item's fields is delegated to it.
      /// </summary>
      public DirectorySelectionViewModel FileSelection{ get; private set; }
      private readonly FileSystemItemViewModel _fileSystemObject;

      public string DisplayName
      {
         get{ return _fileSystemObject.DisplayName;}
      }

      public FileSystemItemViewModel FileSystemObject
      {
         get { return _fileSystemObject; }
      }

      public string Path
      {
         get { return _fileSystemObject.FullPath; }
      }

      public string ComputerName
      {
         get { return _fileSystemObject.ComputerName; }
      }

      public bool IsFile
      {
          get { return _fileSystemObject.NodeType == FileSystemObjectType.File; }
      }

      public bool IsDrive
      {
          get { return _fileSystemObject.NodeType == FileSystemObjectType.Drive; }
      }

      public bool IsFolder
      {
          get { return _fileSystemObject.NodeType == FileSystemObjectType.Folder; }
      }

      public bool IsRemoteShare
      {
          get { return _fileSystemObject.NodeType == FileSystemObjectType.NetworkShare; }
      }

      public bool IsConnected
      {
         get { return _fileSystemObject.IsConnected; }
      }

      public FileSystemObjectType NodeType
      {
         get { return _fileSystemObject.NodeType; }
      }

      /// <summary>
      /// Lazy loading is a setting of the owner, shared by all of its nodes.
      /// </summary>
      public override bool UseLazyLoad()
      {
         return FileSelection.UseLazyLoad;
      }

      /// <summary>
      /// Walks Parent links up to the root, casting each parent to this type, so every ancestor
      /// must be a DirectorySelectionNodeViewModel.
      /// </summary>
      public DirectorySelectionNodeViewModel TopLevelAncestor
      {
         get
         {
            if (Parent != null)
               return ((DirectorySelectionNodeViewModel)Parent).TopLevelAncestor;

            return this;
         }
      }

      public bool IsOnNetworkShare
      {
         get
         {
            // A node counts as on a share when its root is a network share, whatever its own type.
            return (TopLevelAncestor.NodeType == FileSystemObjectType.NetworkShare);
         }
      }

      /// <summary>
      /// The second base argument is true when the owner does not treat the item as a leaf.
      /// </summary>
      public DirectorySelectionNodeViewModel(DirectorySelectionViewModel fileSelection, FileSystemItemViewModel item, DirectorySelectionNodeViewModel parent = null)
      : base(parent, !fileSelection.IsLeafType(item))
      {
          FileSelection = fileSelection;
         _fileSystemObject = item;

         // Overwrites the item's own computer name, so a node under a remote root reports the
         // root's computer.
         if (parent != null && parent.ComputerName != "")
            _fileSystemObject.ComputerName = parent.ComputerName;
      }

      public BitmapSource NodeImage
      {
         get { return _fileSystemObject.NodeImage; }
      }

      protected override void LoadChildren()
      {
         // Hands the load to the owner, which passes the listing to MergeChildren.
         FileSelection.GetDirListingAsync(this);
      }

      protected override void OnNodeExpanded()
      {
         FileSelection.OnNodeExpanded(this);
      }

      protected override void OnNodeCollapsed()
      {
         FileSelection.OnNodeCollapsed(this);
      }

      /// <summary>
      /// On first load the list replaces the children; after that only children whose full path is
      /// not already present are appended, so existing nodes and their expanded state stay and
      /// nothing is removed. E.g. old A, B and new B, C give A, B, C.
      /// </summary>
      public void MergeChildren(List<DirectorySelectionNodeViewModel> children)
      {
         if (ChildrenNotLoaded)
         {
            Children.Clear();
            Children.AddRange(children);
            return;
         }

         var setOfOldChildren = new Dictionary<string, bool>();
         // OfType skips any child that is not a directory node, so such children never block a new
         // one.
         foreach (DirectorySelectionNodeViewModel child in Children.OfType<DirectorySelectionNodeViewModel>())
         {
            setOfOldChildren[child.FileSystemObject.FullPath] = true;
         }

         var missingChildren = children.Where(child => !setOfOldChildren.ContainsKey(child.FileSystemObject.FullPath)).ToList();
         if (missingChildren.Count > 0)
            Children.AddRange(missingChildren);
      }

      public override string ToString()
      {
         // Anything that is neither a drive nor a folder, a network share included, gets the file
         // text.
         string accessibleText = (IsDrive) ? Strings.FileBrowserNodeAccessibilityText_Drive
            : (IsFolder) ? Strings.FileBrowserNodeAccessibilityText_Folder
               : Strings.FileBrowserNodeAccessibilityText_File;

         return String.Format(accessibleText, DisplayName);
      }

      public override int CompareTo(object obj)
      {
         // Expects a DirectorySelectionNodeViewModel; any other argument leaves viewModel null and
         // throws NullReferenceException.
         var viewModel = obj as DirectorySelectionNodeViewModel;

         return string.CompareOrdinal(Path, viewModel.Path);
      }

      public bool IsRecoverMenuItemEnabled
      {
         get
         {
            // Each menu flag asks the owner with its own menu item and this node.
            return FileSelection.IsMenuItemEnabled(DirSelContextMenuItem.RecoverFolder, this);
         }
      }

      public bool IsDeleteMenuItemEnabled
      {
         get
         {
            return FileSelection.IsMenuItemEnabled(DirSelContextMenuItem.DeleteFolder, this);
         }
      }

      public bool IsExcludeMenuItemEnabled
      {
         get
         {
            return FileSelection.IsMenuItemEnabled(DirSelContextMenuItem.ExcludeFolder, this);
         }
      }

      public bool IsDisconnectMenuItemEnabled
      {
         get
         {
            return FileSelection.IsMenuItemEnabled(DirSelContextMenuItem.DisconnectShare, this);
         }
      }

      public bool IsReconnectMenuItemEnabled
      {
         get
         {
            return FileSelection.IsMenuItemEnabled(DirSelContextMenuItem.ReconnectShare, this);
         }
      }
   }
}
