/*
 * Backs the screen for connecting to a network share under a chosen display name, exported through
 * MEF as IConnectToNetworkShare. The path may be typed in or picked with BrowseNetworkShares. That
 * method opens the shared-directory finder through the window manager and copies its selection
 * back. HasSelection needs both a path and a display name, and it is re-announced whenever either
 * changes.
 */
using System.ComponentModel.Composition;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IConnectToNetworkShare))]
    public class ConnectToNetworkShareViewModel : DkScreen, IConnectToNetworkShare
    {
        private string _networkPath;
        private string _displayAs;

        public bool DoConnect
        {
            get;
            set;
        }

        /// <summary>
        /// Resets DoConnect and all four strings; the credentials play no part in HasSelection.
        /// </summary>
        public void Clear()
        {
            DoConnect = false;
            NetworkPath = string.Empty;
            DisplayAs = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
        }

        public override void Activate()
        {
            // Each activation starts with DoConnect false, so an earlier result does not carry
            // over.
            DoConnect = false;

            base.Activate();
        }

        public void PrepareToBeShown()
        {
            Clear();
        }

        public string DisplayAs
        {
            get
            {
                return _displayAs;
            }
            set
            {
                if (value != _displayAs)
                {
                    _displayAs = value;
                    NotifyOfPropertyChange(() => HasSelection);
                }
            }
        }

        public string NetworkPath
        {
            get
            {
                return _networkPath;
            }
            set
            {
                if (_networkPath != value)
                {
                    _networkPath = value;
                    NotifyOfPropertyChange(() => HasSelection);
                }
            }
        }

        /// <summary>
        /// Plain auto-properties, so changing these sends no notification.
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public void BrowseNetworkShares()
        {
            IWindowManager wm = Container.Get<IWindowManager>();
            // The finder comes from the container and must be a FindSharedDirectoryViewModel, or
            // the cast throws.
            var findSharedDirModel = (FindSharedDirectoryViewModel)Container.Get<IFindSharedDirectory>();
            wm.ShowDialog(findSharedDirModel);
            // A path is copied only when the finder reports a selection; otherwise NetworkPath
            // keeps its previous value.
            if (findSharedDirModel.HasSelection)
            {
                NetworkPath = findSharedDirModel.SelectedPath;
                // The setter announces only HasSelection, so the change to NetworkPath itself is
                // raised here.
                NotifyOfPropertyChange(() => NetworkPath);
                NotifyOfPropertyChange(() => HasSelection);
            }                       
        }

        public bool HasSelection
        {
            get
            {
                // Reads the fields directly; both must be non-empty, so a path with an empty
                // DisplayAs gives false.
                return !string.IsNullOrEmpty(_displayAs) && !string.IsNullOrEmpty(_networkPath);
            }
        }
    }
}
