using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using System;
using System.ComponentModel.Composition;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Exported through MEF as IFindSharedDirectory. Lets the user pick a share from the network
    /// tree.
    /// </summary>
    [Export(typeof(IFindSharedDirectory))]
    class FindSharedDirectoryViewModel : DkScreen, IFindSharedDirectory
    {
        #region Private Members
        private readonly ComputerSelectionViewModel _treeView;
        private readonly NetHoodEnumerator _netHoodEnumerator = new NetHoodEnumerator();
        private string _currentSelection;
        #endregion

        public FindSharedDirectoryViewModel()
        {
            // The tree lists resources found by the enumerator that this view model owns.
            _treeView = new ComputerSelectionViewModel(_netHoodEnumerator, true);
            _treeView.NetworkResourceSelected += OnSharedDirectorySelected;
        }

        #region Properties used to bind to view
        public string SelectedPath
        {
            get
            {
                if (string.IsNullOrEmpty(_currentSelection))
                    return string.Empty;

                // The result is always a UNC path. "server\share" becomes "\\server\share", and an
                // existing leading "\\" is kept.
                return _currentSelection.StartsWith(@"\\")
                    ? _currentSelection
                    : @"\\" + _currentSelection;
            }
        }

        public bool HasSelection
        {
            get { return !string.IsNullOrEmpty(_currentSelection); }
        }

        public void OnSharedDirectorySelected(ComputerSelectionNodeViewModel node)
        {
            // Selecting anything other than a share clears the selection, so HasSelection is true
            // only for shares.
            _currentSelection = node.FileSystemObject.NodeType == FileSystemObjectType.NetworkShare ? node.Path : string.Empty;
            NotifyOfPropertyChange(() => SelectedPath);
            NotifyOfPropertyChange(() => HasSelection);
        }

        public ComputerSelectionViewModel NetworkShareSelection
        {
            get { return _treeView; }
        }
        #endregion

    }
}
