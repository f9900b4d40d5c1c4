/*
 * Wraps one deleted-file record for display. Its read-only properties pass the record's fields
 * through, derive the full path, extension and readable size from them, and fetch file-type icons
 * by the record's extension. Each wrapper gets a fresh Guid when it is built, so two wrappers of
 * the same record have different IDs, while IsEqual still treats them as equal by comparing the
 * records. The only mutable state is the selection flag and VersionNumber; changing the flag
 * raises SelectionChanged first and the property notification second.
 */
using System;
using System.Windows.Media;
using Priritix.Interop;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
   public class DeletedFileViewModel : ViewModelBase, IComparable
   {
      private readonly DeletedFileInfo _fileInfo;
      /// <summary>
      /// Raised by the IsSelected setter with this wrapper as argument, and only when the value
      /// really changes.
      /// </summary>
      public event Action<DeletedFileViewModel> SelectionChanged;

      public DeletedFileViewModel(DeletedFileInfo info)
      {
         _fileInfo = info;
      }

      /// <summary>
      /// Equality is by the wrapped record, not by reference or ID: anything that is not a
      /// DeletedFileViewModel gives false, otherwise the two DeletedFileInfo objects decide through
      /// their own IsEqual.
      /// </summary>
      public bool IsEqual(Object obj)
      {
         var viewModel = obj as DeletedFileViewModel;
         if (viewModel == null)
            return false;
         return _fileInfo.IsEqual(viewModel.FileInfo);
      }

      /// <summary>
      /// Created once per instance, so it identifies this wrapper rather than the deleted file;
      /// wrapping the same record twice yields two different IDs.
      /// </summary>
      private readonly Guid _guid = Guid.NewGuid();

      public Guid ID
      {
         get { return _guid; }
      }

      public ImageSource SmallFileTypeImage
      {
         get { return WinApiNativeMethods.GetCachedSmallImageSourceForExtension(_fileInfo.Extension); }
      }

      public ImageSource MediumFileTypeImage
      {
         get { return WinApiNativeMethods.GetCachedMediumImageSourceForExtension(_fileInfo.Extension); }
      }

      public ImageSource LargeFileTypeImage
      {
         get { return WinApiNativeMethods.GetCachedLargeImageSourceForExtension(_fileInfo.Extension); }
      }

      public string FullPath
      {
         // Joined with Path.Combine, e.g. location C:\Docs and name a.txt give C:\Docs\a.txt.
         get { return System.IO.Path.Combine(OriginalLocation, Name); }
      }

      public string Extension
      {
         // Derived from Name and includes the leading dot, e.g. ".txt"; a name without a dot gives
         // an empty string. The icon getters use the record's own Extension instead.
         get { return System.IO.Path.GetExtension(Name); }
      }

      public string Name
      {
         get { return _fileInfo.Name; }
      }

      public string FileType
      {
         get { return _fileInfo.FileType; }
      }

      public DateTime LastModified
      {
         get { return _fileInfo.DateModified; }
      }

      public UInt64 FileSize
      {
         get { return _fileInfo.FileSize; }
      }

      public string FileSizeText
      {
         get { return _fileInfo.FileSize.ToFileSize(); }
      }

      public Int32 NumVersions
      {
         get { return _fileInfo.NumVersions; }
      }

      public string OriginalLocation
      {
         get { return _fileInfo.OriginalLocation; }
      }

      public DateTime DateDeleted
      {
         get { return _fileInfo.DateDeleted; }
      }

      public string DeletedBy
      {
         get { return _fileInfo.DeletedBy; }
      }

      public string OwnedBy
      {
         get { return _fileInfo.OwnedBy; }
      }

      public string ComputerName
      {
         get { return _fileInfo.ComputerName; }
      }

      public bool IsFromFreeSpace
      {
         get { return _fileInfo.IsFromFreeSpace; }
      }

      public string ParentDirectory
      {
         get { return _fileInfo.FullParentDirectory; }
      }

      public UInt32 State
      {
         get { return _fileInfo.FileState; }
      }

      public DeletedFileInfo FileInfo
      {
         get { return _fileInfo; }
      }

      private bool _isSelected;

      public bool IsSelected
      {
         get { return _isSelected; }
         set
         {
            // Returning on an unchanged value keeps the event and the notification from firing on
            // repeated sets.
            if (value == _isSelected) return;
            _isSelected = value;

            // Listeners hear of the change before bindings are notified.
            if (SelectionChanged != null) SelectionChanged(this);

            NotifyOfPropertyChange(() => IsSelected);
         }
      }

      /// <summary>
      /// Set from outside; nothing in this class reads it or ties it to the record.
      /// </summary>
      public int VersionNumber { get; set; }

      public int CompareTo(object obj)
      {
         var viewModel = obj as DeletedFileViewModel;

         // Ordinal comparison is case-sensitive and culture-independent, so "B.txt" sorts before
         // "a.txt".
         return string.CompareOrdinal(FullPath, viewModel.FullPath);
      }
   }
}
