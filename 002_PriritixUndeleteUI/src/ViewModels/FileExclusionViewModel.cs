using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Utils;
using Priritix.Undelete.UI.Views;

namespace Priritix.Undelete.UI.ViewModels
{
	public class FileExclusionViewModel: ViewModelBase
	{
		#region constructor
		public FileExclusionViewModel()
		{
			_treeViewModel = new FileSystemFileBrowserViewModel();
			_treeViewModel.NewFolderSelected += TreeViewModelOnNewFolderSelected;

			SelectedExclusionType = ExclusionType.VolumesAndFolders;

			MasterExtensionsList = new RangeObservableCollection<ExcludeExtensionInfo>();
		}
		#endregion


		#region new extension

		public string NewExtension
		{
			get
			{
				return _newExtension;
			}
			set
			{
				if (_newExtension == value)
				{
					return;
				}

				_newExtension = value;
				NotifyOfPropertyChange(() => CanAddNewExtension);
				NotifyOfPropertyChange(() => NewExtension);
			}
		}

		public string NewExtensionDescription
		{
			get
			{
				return _newExtensionDescription;
			}
			set
			{
				if (_newExtensionDescription == value)
				{
					return;
				}

				_newExtensionDescription = value;
				NotifyOfPropertyChange(() => NewExtensionDescription);
				NotifyOfPropertyChange(() => CanAddNewExtension);
			}
		}

		// button enabled/disable handler
		public bool CanAddNewExtension
		{
			get
			{
				return !string.IsNullOrEmpty(NewExtension) && !string.IsNullOrEmpty(NewExtensionDescription);
			}
		}

		public void AddNewExtension()
		{
			if (!CanAddNewExtension)
			{
				return;
			}

			// add preceeding '.' as case demands or else sorting will be weird
			string ext = NewExtension.StartsWith(".") ? NewExtension.ToUpper() : "." + NewExtension.ToUpper();


			var savedExtensionInfo = new ExcludeExtensionInfo(ext, NewExtensionDescription, false);
			SaveExtensionsList.Add(savedExtensionInfo);

			// InsertSorted returns the index the item landed at, which becomes the selection so
			// RemoveExtensionFromMasterList deletes by that position.
			SelectedExtension = MasterExtensionsList.InsertSorted(savedExtensionInfo);

			// last thing: clear extension and descrption
			NewExtension = string.Empty;
			NewExtensionDescription = string.Empty;
		}

		public int SelectedExtension
		{
			get
			{
				return _selectedExtension;
			}
			set
			{
				if (_selectedExtension == value)
				{
					return;
				}
				_selectedExtension = value;
				NotifyOfPropertyChange(() => SelectedExtension);
			}
		}

		#endregion

		public void PrepareToBeShown()
		{
			UndeleteManager.GetInstance().RequestFileSystemVolumesManager.PerformRequest(string.Empty);
		}

		#region Properties
		public ExclusionType SelectedExclusionType
		{
			get
			{
				return _selectedExclusionType;
			}
			set
			{
				if (value == _selectedExclusionType) return;
				_selectedExclusionType = value;
				// Switching tab type changes CanAdd and both Is...Type flags, so every binding is
				// refreshed at once.
				NotifyAllPropertiesChange();
			}
		}

		public string SelectedFolder
		{
			get
			{
				return _treeViewModel.SelectedPath;
			}
		}
		public string SelectedFullFolderPath
		{
			get
			{
				return _treeViewModel.SelectedFullPath;
			}
		}

		//  request to add subfolders as in name
		public bool AlsoExcludeSubFolders { get; set; }

		// are we storing volumes?
		public bool ExcludeOnAllVolumes { get; set; }

		public string SelectedFolderDisplay
		{
			get
			{
				return FileNameHelper.ShowLimitedFilePath(SelectedFolder, 35);
			}
		}

		public event Action NewFileSystemItemSelected;

		public bool IsVolumeAndFolderType
		{
			get
			{
				return SelectedExclusionType == ExclusionType.VolumesAndFolders;
			}
		}

		public bool IsExtensionType
		{
			get
			{
				return SelectedExclusionType == ExclusionType.Extensions;
			}
		}
		public void SetLastSaved()
		{
			if (FileExclusionList != null && FileExclusionList.Count > 0)
			{
				// The saved snapshot is the entries joined with "|" in order, so reordering the
				// list also counts as a change.
				_lastSavedFileExclusions = string.Join("|", FileExclusionList);
			}
			else
			{
				_lastSavedFileExclusions = string.Empty;
			}
		}

		private void TreeViewModelOnNewFolderSelected()
		{
			// The folder-selected event may arrive off the UI thread, so listeners are raised on
			// the UI thread.
			Execute.OnUIThread(NewFileSystemItemSelected);
			NotifyAllPropertiesChange();
		}

		public DirectorySelectionViewModel DirectorySelection
		{
			get { return _treeViewModel; }
		}

		public List<ExcludeExtensionInfo> SelectedExtensions
		{
			get
			{
				return _selectedExtensions;
			}
			set
			{
				if (ReferenceEquals(_selectedExtensions, value))
				{
					return;
				}
				_selectedExtensions = value;
				NotifyOfPropertyChange(() => CanAdd);
			}
		}

		public List<string> SelectedExclusions
		{
			get
			{
				return _selectedExclusions;
			}
			set
			{
				if (ReferenceEquals(_selectedExclusions, value))
				{
					return;
				}
				_selectedExclusions = value;
				NotifyOfPropertyChange(() => CanRemove);
			}
		}

		public ObservableCollection<string> FileExclusionList
		{
			get
			{
				return _fileExclusionList;
			}
		}

		#endregion

		#region State

		public enum ExclusionType
		{
			VolumesAndFolders = 0,
			Extensions
		}

		#endregion

		#region helpers

		public bool CanAdd
		{
			get
			{
				return (SelectedExclusionType == ExclusionType.VolumesAndFolders && !string.IsNullOrEmpty(SelectedFolder)) ||
						(SelectedExclusionType == ExclusionType.Extensions && SelectedExtensions != null && SelectedExtensions.Count > 0);
			}
		}

		public bool CanRemove
		{
			get
			{
				return (SelectedExclusions != null && SelectedExclusions.Count > 0);
			}

		}


		public void UpdateMasterExtensionListAboutExclusions(List<string> fileExclusions)
		{
			// check for file exclusions that are listed
			// get list of global extension exclude exclusions
			var savedExclusionDict = new Dictionary<string, bool>();
			foreach (string exclusion in fileExclusions)
			{
				// Matches only global extension entries of the form "\*\*.EXT"; drive-specific
				// entries such as "C:\*\*.EXT" fail the anchor and do not mark the master list as
				// excluded.
				Match m = Regex.Match(exclusion, @"^\\\*\\\*(\..+)$", RegexOptions.IgnoreCase);
				if (m.Success && m.Groups.Count >= 1)
				{
					var extension = m.Groups[1].Value;
					savedExclusionDict[extension.ToUpper()] = true;
				}
			}

			// set all file exclusions we know about as excluded
			foreach (var extensionInfo in MasterExtensionsList)
			{
				if (savedExclusionDict.ContainsKey(extensionInfo.Extension.ToUpper()))
				{
					extensionInfo.IsExcluded = true;
				}
				else
				{
					extensionInfo.IsExcluded = false;
				}
			}
		}

		public void LoadFileExclusions(List<string> fileExclusions)
		{
			if (_fileExclusionList == null)
			{
				// The list is created from fileExclusions and then cleared and refilled, so it
				// ends up with the same contents either way.
				_fileExclusionList = new ObservableCollection<string>(fileExclusions);
			}
			_fileExclusionList.Clear();
			foreach (var exclusion in fileExclusions)
			{
				_fileExclusionList.Add(exclusion);
			}

			// Records the just-loaded list as the saved baseline so HasChanged starts out false.
			_lastSavedFileExclusions = string.Join("|", FileExclusionList);

			UpdateMasterExtensionListAboutExclusions(fileExclusions);
		}

		// special treatment for extensions
		protected bool HaveExtensionsChanged
		{
			get
			{
				// ExcludeExtensionInfo items are joined through their ToString, so a change is
				// only detected if that text reflects the edited fields.
				return !(_lastSavedExtensionList == string.Join("|", SaveExtensionsList));
			}
		}

		protected bool HaveExclusionsChanged
		{
			get
			{
				return !(_lastSavedFileExclusions == string.Join("|", FileExclusionList));
			}
		}

		public bool HasChanged
		{
			get
			{
				return (HaveExclusionsChanged || HaveExtensionsChanged);
			}
		}

		#endregion

		#region commands

		public void AddExclusion(DirectorySelectionNodeViewModel node)
		{
			if (!CanAdd) return;
			if (SelectedExclusionType == ExclusionType.VolumesAndFolders)
			{
				AddFileExclusion(node);
			}
			else if (SelectedExclusionType == ExclusionType.Extensions)
			{
				AddFileExtensionExclusion();
			}
		}

		public int ExclusionVolumeIndex { get; set; }

		// 0 = all volumes, [1..n] = specific drive
		public List<string> DriveList
		{
			get
			{
				// The "all volumes" entry is always first so that ExclusionVolumeIndex 0 means
				// global.
				List<string> list = new List<string> { Strings.GlobalSettings_FileExclusions_All_volumes };
				list.AddRange(_treeViewModel.Drives.Select(drive => drive.DisplayName));
				return list;
			}
		}

		private void AddFileExtensionExclusion()
		{
			foreach (var extInfo in SelectedExtensions)
			{
				extInfo.IsExcluded = true;

				// format file exclusion
				var exclusion = ExclusionVolumeIndex == 0 ? _GLOBAL_PREFIX : _treeViewModel.Drives[ExclusionVolumeIndex - 1].DisplayName + _GLOBAL_PREFIX;
				exclusion += extInfo.Extension;
				AddExclusionIfNew(exclusion);
			}

			// done
			SelectedExtensions.Clear();
			NotifyOfPropertyChange(() => SelectedExtensions);
			NotifyOfPropertyChange(() => CanAdd);
		}

		public void RemoveExtensionFromMasterList()
		{
			// A negative index means nothing is selected in the master list.
			if (MasterExtensionsList.Count == 0 || SelectedExtension < 0)
			{
				return;
			}

			int whereToDeleteFrom = SelectedExtension;
			var extensionToDelete = MasterExtensionsList[whereToDeleteFrom];
			MasterExtensionsList.RemoveAt(whereToDeleteFrom);
			SaveExtensionsList.Remove(extensionToDelete);

			NotifyOfPropertyChange(() => SelectedExtensions);
			NotifyOfPropertyChange(() => CanAdd);
		}

		public void RemoveExtensionFromExclusionList()
		{
			if (SelectedExclusions == null || SelectedExclusions.Count == 0)
			{
				return;
			}

			ExcludeExtensionInfo foundExtension;
			foreach (var exclusion in SelectedExclusions)
			{
				FileExclusionList.Remove(exclusion);
				if (TryFindExtension(exclusion, out foundExtension))
				{
					// Only global extension entries map back to the master list; the flag is
					// cleared so the extension shows as no longer excluded.
					foundExtension.IsExcluded = false;
				}
			}

			NotifyOfPropertyChange(() => SelectedExclusions);
			NotifyOfPropertyChange(() => SelectedExtensions);
			NotifyOfPropertyChange(() => CanRemove);
		}

		private bool TryFindExtension(string exclusion, out ExcludeExtensionInfo extension)
		{
			extension = null;
			if (!exclusion.StartsWith(_GLOBAL_PREFIX + "."))
			{
				return false;
			}

			// The global prefix is 4 characters, so this strips it and leaves the extension with
			// its leading dot; changing _GLOBAL_PREFIX requires changing this offset.
			string ext = exclusion.Substring(4);

			extension = MasterExtensionsList.FirstOrDefault(e => e.Extension.Equals(ext, StringComparison.OrdinalIgnoreCase));
			return extension != null;
		}

		private void AddExclusionIfNew(string exclusion)
		{
			// Duplicates are detected case-insensitively, so "C:\A\" and "c:\a\" count as one
			// entry.
			if (FileExclusionList.Any(f => f.ToLower() == exclusion.ToLower()))
			{
				return;
			}

			FileExclusionList.Add(exclusion);
		}

		// add folder to top level folder exclusion list
		private void AddFileExclusion(DirectorySelectionNodeViewModel node)
		{
			string fileName = SelectedFullFolderPath;
			if (node.IsFile)
			{
				// A file is added by its exact path with no validation; the volume and subfolder
				// options below apply to folders only.
				AddFileExclusion(fileName, false);
				return;
			}
			else
			{
				// A trailing backslash marks the entry as a folder rather than a file.
				fileName += "\\";
			}

			if (ExcludeOnAllVolumes)
			{
				var relativeDir = FileNameHelper.GetRelativeDirectory(fileName);
				// Dropping the drive and keeping a leading backslash makes the entry apply on
				// every volume.
				fileName = @"\" + relativeDir;
			}

			if (AlsoExcludeSubFolders)
			{
				// The "*\" suffix marks the entry as covering all subfolders.
				fileName += @"*\";
			}

			if (!_fileExclusionList.Contains(fileName))
			{
				AddExclusionIfNew(fileName);
			}
		}

		#endregion

		#region extensions

		// list of extensions we know we have
		public List<ExcludeExtensionInfo> SaveExtensionsList
		{
			get
			{
				return _saveExtensionsList;
			}
			set
			{
				_saveExtensionsList.Clear();
				_saveExtensionsList.AddRange(value);

				// Assigning a new list resets the change baseline and rebuilds the master list to
				// mirror it.
				_lastSavedExtensionList = string.Join("|", _saveExtensionsList);

				MasterExtensionsList.Clear();
				MasterExtensionsList.AddRange(value);
			}
		}

		private string _newExtension;
		public RangeObservableCollection<ExcludeExtensionInfo> MasterExtensionsList { get; private set; }
		private string _newExtensionDescription;
		private int _selectedExtension;
		#endregion

		#region validation
		public enum CustomExclusionError
		{
			BadDrive,
			BadPath,
			None,
		}

		public CustomExclusionError ValidateExclusionPath(string path)
		{
			string matchVolume = null;
			foreach (var drive in _treeViewModel.Drives)
			{
				// Every drive is tested and the last match wins, so with overlapping display names
				// the later drive in the list decides.
				if (path.StartsWith(drive.DisplayName))
				{
					matchVolume = drive.DisplayName;
				}
			}
			if (String.IsNullOrEmpty(matchVolume))
			{
				return CustomExclusionError.BadDrive;
			}

			var dirPath = path.Substring(matchVolume.Length);
			// For "C:\Temp\" after the drive name "C:" this gives "\Temp\", which splits to ["",
			// "Temp", ""]; empty first and last parts are how a leading and trailing backslash are
			// enforced.
			var splitPath = dirPath.Split('\\');
			// With fewer than two parts the path has no backslash at all after the drive name.
			if (splitPath.Length < 2)
			{
				return CustomExclusionError.BadPath;
			}

			// always must start and end in back slash
			if (!String.IsNullOrEmpty(splitPath[0]) || !String.IsNullOrEmpty(splitPath[splitPath.Length - 1]))
			{
				return CustomExclusionError.BadPath;
			}

			return CustomExclusionError.None;
		}

		public void AddFileExclusion(string filePath, bool doValidation)
		{
			// Internal callers pass false to skip validation, since paths built from the tree are
			// already well formed.
			var errorKind = doValidation ? ValidateExclusionPath(filePath) : CustomExclusionError.None;
			if (errorKind != CustomExclusionError.None)
			{
				switch (errorKind)
				{
					case CustomExclusionError.BadDrive:
						MessageDialog.ShowDialog(MessageDialog.DefaultTitle, Strings.GlobalSettings_FileExclusions_BadDrive, null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
						break;
					case CustomExclusionError.BadPath:
						MessageDialog.ShowDialog(MessageDialog.DefaultTitle, Strings.GlobalSettings_FileExclusions_BadPath, null, MessageDialogImage.Error, MessageDialogButtons.Ok, null, null, false);
						break;
				}
				return;
			}
			AddExclusionIfNew(filePath);
		}

		public void AddGlobalFileExtension(string extension)
		{
			var extensionText = extension.StartsWith(".") ? extension.ToUpper() : "." + extension.ToUpper();
			// The stored exclusion uses the lower-case extension while the saved-extension lookup
			// below uses the upper-case form, so matching against FileExclusionList must stay
			// case-insensitive.
			FileExclusionList.Add(_GLOBAL_PREFIX + extensionText.ToLower());

			var foundExtension = SaveExtensionsList.FirstOrDefault(f => f.Extension == extensionText);
			if (foundExtension == null)
			{
				foundExtension = new ExcludeExtensionInfo(extensionText, String.Empty, true);
				SaveExtensionsList.Add(foundExtension);
			}
			else
			{
				foundExtension.IsExcluded = true;
			}
		}

		#endregion

		#region fields

		private readonly FileSystemFileBrowserViewModel _treeViewModel;
		private string _lastSavedFileExclusions;

		// save previous list
		private string _lastSavedExtensionList;

		private ObservableCollection<string> _fileExclusionList = new ObservableCollection<string>();
		private readonly List<ExcludeExtensionInfo> _saveExtensionsList = new List<ExcludeExtensionInfo>();

		private ExclusionType _selectedExclusionType;
		private List<ExcludeExtensionInfo> _selectedExtensions;
		private List<string> _selectedExclusions;

		private const string _GLOBAL_PREFIX = "\\*\\*";

		#endregion
	}
}
