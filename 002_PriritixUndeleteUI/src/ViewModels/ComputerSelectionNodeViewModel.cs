/*
 * Represents one node of the network browser tree, wrapping a FileSystemItemViewModel that
 * supplies its name, path, type and icon. The node is a domain, a computer, a share or a loading
 * placeholder. With lazy loading on, LoadChildren first shows a placeholder child. It then starts
 * a worker thread that asks the selection's NetHood enumerator for the domain's computers or the
 * computer's shares. The thread reports through the OnChildrenLoaded delegate, and each node
 * subscribes its own HandleChildrenLoaded to it, which swaps the placeholder for real child nodes
 * on the UI thread. Every child shares the same ComputerSelectionViewModel, whose IsLeafType
 * decides whether that child can expand further.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Priritix.Logging;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Delegate defines object type that is notified when an explorer loader has finished it's load
    /// </summary>
    public delegate void NetworkResourceLoadedHandler(object sender, NetworkResourceLoadedEventArg args);

    /// <summary>
    /// Models a domain, computer or network share node in the computer browser tree
    /// </summary>
    public class ComputerSelectionNodeViewModel : BaseTreeViewItemViewModel
    {
        public ComputerSelectionViewModel ComputerSelection { get; private set; }
        private readonly FileSystemItemViewModel _fileSystemObject;
        /// <summary>
        /// Backing delegate of OnChildrenLoaded, kept as a field so the worker threads in
        /// LoadChildren can invoke it directly; both constructors add HandleChildrenLoaded, so it
        /// holds at least that handler once a node exists.
        /// </summary>
        private NetworkResourceLoadedHandler _childrenLoadedHandler;

        public event NetworkResourceLoadedHandler OnChildrenLoaded
        {
            add { _childrenLoadedHandler += value; }
            remove { _childrenLoadedHandler -= value; }
        }

        /// <summary>
        /// Returns true, telling the base tree item to use lazy loading, so children come from
        /// LoadChildren rather than being built up front.
        /// </summary>
        public override bool UseLazyLoad() { return true; }

        /// <summary>
        /// Display name is just the friendly name
        /// </summary>
        public string DisplayName { get { return _fileSystemObject.DisplayName; } }
        public FileSystemItemViewModel FileSystemObject { get { return _fileSystemObject; } }
        public string Path { get { return _fileSystemObject.FullPath; } }
        public string ComputerName { get { return _fileSystemObject.ComputerName; } }
        public bool IsDomain { get { return _fileSystemObject.NodeType == FileSystemObjectType.Domain; } }
        public bool IsComputer { get { return _fileSystemObject.NodeType == FileSystemObjectType.Computer; } }

        #region CTOR
        /// <summary>
        /// Builds a real node; the base's second argument is true unless the item's type is the
        /// selection's leaf type, e.g. a Computer item with shares excluded passes false.
        /// </summary>
        public ComputerSelectionNodeViewModel(ComputerSelectionViewModel selection, FileSystemItemViewModel item, ComputerSelectionNodeViewModel parent = null)
            : base(parent, selection.IsLeafType(item.NodeType) == false)
        {
            ComputerSelection = selection;
            _fileSystemObject = item;
            OnChildrenLoaded += HandleChildrenLoaded;
        }

        /// <summary>
        /// Builds the loading placeholder: an Unknown-type item named by the given text with an
        /// empty computer name; it passes false to the base and sets no ComputerSelection.
        /// </summary>
        public ComputerSelectionNodeViewModel(ComputerSelectionViewModel selection, ComputerSelectionNodeViewModel parent, string text)
            : base(parent, false)
        {
            _fileSystemObject = new FileSystemItemViewModel(FileSystemObjectType.Unknown, text, true, "");
            OnChildrenLoaded += HandleChildrenLoaded;
        }
        #endregion CTOR

        public void HandleChildrenLoaded(object sender,NetworkResourceLoadedEventArg args)
        {
            // Called from a loader thread, so the work is marshalled to the UI thread before
            // Children is touched.
            Execute.OnUIThread(() =>
            {
                // Remove Loading...
                Children.Clear();

                foreach( FileSystemItem item in args.Items)
                {
                    // The child's type comes from the event, Computer for a domain lookup and
                    // NetworkShare for a computer lookup, while its computer name comes from each
                    // returned item.
                    FileSystemItemViewModel fsItem = new FileSystemItemViewModel(args.Type, item.Name, true, item.ComputerName);
                    // This node becomes the parent, and the new child's expandability is again
                    // decided by IsLeafType.
                    ComputerSelectionNodeViewModel node = new ComputerSelectionNodeViewModel(ComputerSelection, fsItem, this);
                    Children.Add(node);
                }
            });
        }

        private ComputerSelectionNodeViewModel GetDummyComputerSelectionNode(string domain)
        {
            // Fills the localized searching text with the given name; LoadChildren passes
            // DisplayName for computers as well as for domains.
            string loadingString = string.Format(Strings.ConnectToRemoteComputer_SearchingDomain, domain);
            
            ComputerSelectionNodeViewModel node = new ComputerSelectionNodeViewModel(ComputerSelection, this, loadingString);
            return node;
        }

        public System.Windows.Media.Imaging.BitmapSource NodeImage
        {
            get { return _fileSystemObject.NodeImage; }
        }

        /// <summary>
        /// Adds a placeholder node and loads the domain's computers or the computer's shares on a worker thread
        /// </summary>
        protected override void LoadChildren()
        {
            Children.Add(GetDummyComputerSelectionNode(DisplayName)); // gets replaced by worker process since modal dialog blocks removal on the Children (loaded threaded modification exception)

            // Only domains and computers start a lookup; for any other type the placeholder is the
            // only child added.
            if (FileSystemObject.NodeType == FileSystemObjectType.Domain)
            {
                // A new thread per expansion keeps the network lookup off the UI thread; a lookup
                // that throws here is logged and brings no result, so the placeholder stays.
                Thread _thread = new Thread(() =>
                {
                    try
                    {
                        List<FileSystemItem> items = ComputerSelection.NetHood.GetComputers(DisplayName);
                        _childrenLoadedHandler(this, new NetworkResourceLoadedEventArg(items, FileSystemObjectType.Computer));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "Failed to list the computers of domain: " + DisplayName);
                    }
                });
                _thread.Start();
            }
            else if (FileSystemObject.NodeType == FileSystemObjectType.Computer)
            {
                // Same pattern as the domain branch, but it lists shares and tags the resulting
                // children NetworkShare.
                Thread _thread = new Thread(() =>
                {
                    try
                    {
                        List<FileSystemItem> shares = ComputerSelection.NetHood.GetShares(DisplayName);
                        _childrenLoadedHandler(this, new NetworkResourceLoadedEventArg(shares, FileSystemObjectType.NetworkShare));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "Failed to list the shares of computer: " + DisplayName);
                    }
                });
                _thread.Start();
            }
        }

        public override string ToString()
        {
            // Domains get the domain wording; every other node, including shares and placeholders,
            // gets the computer wording.
            string text = IsDomain ? Strings.ComputerBrowserNodeAccessibilityText_Domain : Strings.ComputerBrowserNodeAccessibilityText_Computer;
            return string.Format(text, DisplayName);
        }

        public override int CompareTo(object obj)
        {
            var item = obj as ComputerSelectionNodeViewModel;
            // Ordinal comparison of Path, so case counts: "B" sorts before "a" because 'B' (66) is
            // below 'a' (97).
            return string.CompareOrdinal(Path, item.Path);
        }
    }

}
