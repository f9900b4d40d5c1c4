/*
 * Holds the root domains of the network browser and the settings its nodes share. The constructor
 * asks the NetHoodEnumerator for domains synchronously and wraps each as a top-level
 * ComputerSelectionNodeViewModel. Nodes later reach the same enumerator through NetHood to load
 * computers and shares. NetworkResourceLoadedEventArg carries one such load result: the found
 * items and the type they become. Selection and domain-load events are dispatched to the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Microsoft.Win32;

namespace Priritix.Undelete.UI.ViewModels
{
    public class NetworkResourceLoadedEventArg : EventArgs
    {
        public List<FileSystemItem> Items;
        /// <summary>
        /// Type given to every child node built from Items.
        /// </summary>
        public FileSystemObjectType Type;
        public NetworkResourceLoadedEventArg(List<FileSystemItem> resources, FileSystemObjectType type)
        {
            Items = resources;
            Type = type;
        }
    }

    public class ComputerSelectionViewModel : ViewModelBase
    {
        private readonly ObservableCollection<ComputerSelectionNodeViewModel> _domains;

        public event Action<ComputerSelectionNodeViewModel> NetworkResourceSelected;
        public event Action<ObservableCollection<ComputerSelectionNodeViewModel>> DomainsLoaded;

        private readonly NetHoodEnumerator _netHoodEnumerator;

        /// <summary>
        /// Chooses where the tree ends; see IsLeafType.
        /// </summary>
        private readonly bool _includeNetworkShares;

        public ComputerSelectionViewModel(NetHoodEnumerator netHoodEnumerator, bool includeNetworkShares)            
        {
            _includeNetworkShares = includeNetworkShares;
            _netHoodEnumerator = netHoodEnumerator;

            _domains = new ObservableCollection<ComputerSelectionNodeViewModel>();
            List<FileSystemItem> items = _netHoodEnumerator.GetDomains();
            foreach (FileSystemItem item in items)
            {
                FileSystemItemViewModel fs = new FileSystemItemViewModel(FileSystemObjectType.Domain, item.Name, true, item.ComputerName);
                _domains.Add(new ComputerSelectionNodeViewModel(this, fs));
            }

            RaisedDomainsLoadedEvent();
        }

        /// <summary>
        /// Returns true for the type at which the tree stops. With shares excluded a Computer is
        /// the leaf, so domains expand only to computers. With shares included a Computer expands
        /// further and NetworkShare is the leaf.
        /// </summary>
        public bool IsLeafType(FileSystemObjectType type)
        {
            if (_includeNetworkShares == false)
            {
                return type == FileSystemObjectType.Computer;
            }
            else
            {
                return type == FileSystemObjectType.NetworkShare;
            }
        }

        public NetHoodEnumerator NetHood { get { return _netHoodEnumerator; } }

        #region Public Properties
        public ObservableCollection<ComputerSelectionNodeViewModel> Domains
        {
            get
            {
                return _domains;
            }
        }
        #endregion Public Properties

        #region Public Functions
        
        public void Clear()
        {
            _domains.Clear();
        }

        protected void RaisedDomainsLoadedEvent()
        {
            if (DomainsLoaded != null)
            {
                // Skips dispatch when there are no subscribers; when there are, the handlers run
                // on the UI thread.
                Execute.OnUIThread(() => DomainsLoaded(_domains));
            }
        }
        protected void RaiseNetworkResourceSelectedEvent(ComputerSelectionNodeViewModel node)
        {
            if (NetworkResourceSelected != null)
            {
                Execute.OnUIThread(() => NetworkResourceSelected(node));
            }
        }

        public void OnNewSelection(ComputerSelectionNodeViewModel node)
        {
            // A null selection raises nothing.
            if (node == null)
            {
                return;
            }

            RaiseNetworkResourceSelectedEvent(node);
        }
        #endregion Public Functions
    }
}
