/*
 * A WPF tree view control for choosing directories that turns context-menu clicks into events
 * carrying the selected node. On first load it hooks right-clicks so the clicked tree item gets
 * focus, which also selects it. If ShowContextMenu is true, it then wires menu items, found by
 * position, to the events. Selection changes are passed to the DataContext view model through
 * OnNewSelection, and the Refresh item runs that same path again. ShowContextMenu is read only
 * once, so it must be set before Loaded fires.
 */
using Priritix.Undelete.UI.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for DirectorySelectionUserControl.xaml
    /// </summary>
    public partial class DirectorySelectionUserControl : UserControl
    {
        #region Consts and Vars

        /// <summary>
        /// Positions in the treeviewContextMenu resource's Items collection; 4 and 7 are not wired
        /// here. Each value must match the menu's item order, because adding or moving an item
        /// shifts every index after it.
        /// </summary>
        private const int MENU_RESTORE_FOLDER = 0;
        private const int MENU_RESTORE_FOLDER_SOMEWHERE_ELSE = 1;
        private const int MENU_DELETE_FOLDER = 2;
        private const int MENU_EXCLUDE_FOLDER = 3;
        private const int MENU_DISCONNECT_SHARE = 5;
        private const int MENU_RECONNECT_SHARE = 6;
        private const int MENU_REFRESH = 8;

        /// <summary>
        /// Loaded can fire more than once. Without this guard, the handlers would be attached again
        /// and one menu click would raise its event twice.
        /// </summary>
        private bool _isLoaded = false;

        /// <summary>
        /// Each event receives SelectedItem as it is at click time, which is null when nothing is
        /// selected.
        /// </summary>
        public event Action<DirectorySelectionNodeViewModel> DeleteFolder;
        public event Action<DirectorySelectionNodeViewModel> ExcludeFolder;
        public event Action<DirectorySelectionNodeViewModel> RestoreFolder;
        public event Action<DirectorySelectionNodeViewModel> RestoreFolderSomewhereElse;
        public event Action<DirectorySelectionNodeViewModel> DisconnectShare;
        public event Action<DirectorySelectionNodeViewModel> ReconnectShare;

        #endregion Consts and Vars

        #region ShowContextMenu

        /// <summary>
        /// Defaults to false, so the menu stays collapsed unless the host sets this to true.
        /// </summary>
        public static readonly DependencyProperty ShowContextMenuProperty =
            DependencyProperty.Register("ShowContextMenu", typeof(bool), typeof(DirectorySelectionUserControl), new PropertyMetadata(default(bool)));

        public bool ShowContextMenu
        {
            get { return (bool)GetValue(ShowContextMenuProperty); }
            set { SetValue(ShowContextMenuProperty, value); }
        }

        #endregion ShowContextMenu

        #region Lifecylce

        public DirectorySelectionUserControl()
        {
            InitializeComponent();

            // The wiring waits for Loaded because property values given in markup are applied
            // after the constructor runs, so ShowContextMenu is not yet set here.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;

            //needed to right click it then perform relevant menu operation
            treeView.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            var cm = treeView.Resources["treeviewContextMenu"] as ContextMenu;
            // A hidden menu gets no click handlers, so none of the folder or share events can
            // fire. The right-click focus handler above stays attached.
            if (!ShowContextMenu)
            {
                cm.Visibility = Visibility.Collapsed;
                return;
            }


            var mnuRestore = (MenuItem)cm.Items[MENU_RESTORE_FOLDER];
            // Each handler checks for subscribers first, so clicking an item that has no listener
            // does nothing.
            mnuRestore.Click += (o, args) =>
            {
                if (RestoreFolder != null)
                {
                    RestoreFolder(SelectedItem);
                }
            };

            var mnuRestSomewhereElse = (MenuItem)cm.Items[MENU_RESTORE_FOLDER_SOMEWHERE_ELSE];
            mnuRestSomewhereElse.Click += (o, args) =>
            {
                if (RestoreFolderSomewhereElse != null)
                {
                    RestoreFolderSomewhereElse(SelectedItem);
                }
            };

            var mnuDelete = (MenuItem)cm.Items[MENU_DELETE_FOLDER];
            mnuDelete.Click += (o, args) =>
            {
                if (DeleteFolder != null)
                {
                    DeleteFolder(SelectedItem);
                }
            };

            var exclude = (MenuItem)cm.Items[MENU_EXCLUDE_FOLDER];
            exclude.Click += (o, args) =>
            {
                if (ExcludeFolder != null)
                {
                    ExcludeFolder(SelectedItem);
                }
            };

            var disconnect = (MenuItem)cm.Items[MENU_DISCONNECT_SHARE];
            disconnect.Click += (o, args) =>
            {
                if (DisconnectShare != null)
                {
                    DisconnectShare(SelectedItem);
                }
            };

            var reconnect = (MenuItem)cm.Items[MENU_RECONNECT_SHARE];
            reconnect.Click += (o, args) =>
            {
                if (ReconnectShare != null)
                {
                    ReconnectShare(SelectedItem);
                }
            };

            var mnuRefresh = (MenuItem)cm.Items[MENU_REFRESH];
            // Null arguments are fine here because OnSelectionChanged ignores both sender and
            // args.
            mnuRefresh.Click += (o, args) =>
            {
                //refresh, then recalc the checks
                OnSelectionChanged(null,null);
            };
        }
        #endregion Lifecylce

        #region COntextMenuUX

        /// <summary>
        /// DataContext must be a DirectorySelectionViewModel, or the cast throws. A selected item
        /// of another type is ignored, and having no selection sends null to the view model.
        /// </summary>
        public void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            var vm = (DirectorySelectionViewModel)DataContext;
            if (treeView.SelectedItem != null)
            {
                if (treeView.SelectedItem is DirectorySelectionNodeViewModel)
                {
                    var node = (DirectorySelectionNodeViewModel)treeView.SelectedItem;
                    vm.OnNewSelection(node);
                }
            }
            else
            {
                vm.OnNewSelection(null);
            }
        }

        /// <summary>
        /// Null when nothing is selected or when the selected item is not a
        /// DirectorySelectionNodeViewModel.
        /// </summary>
        public DirectorySelectionNodeViewModel SelectedItem
        {
            get
            {
                return (treeView.SelectedItem as DirectorySelectionNodeViewModel);
            }
        }

        /// <summary>
        /// This preview event runs before the tree handles the press. Focusing the item selects it,
        /// so the menu actions then act on the clicked node. Right-clicks outside any item are left
        /// unhandled and keep the old selection.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Climbs visual parents from the clicked element, for example a TextBlock inside an item
        /// template, up to the nearest TreeViewItem. It returns null if it reaches the top without
        /// finding one.
        /// </summary>
        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

       #endregion COntextMenuUX
    }
}
