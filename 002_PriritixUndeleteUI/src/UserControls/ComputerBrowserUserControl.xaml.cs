using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for ComputerBrowserUserControl.xaml
    /// </summary>
    public partial class ComputerBrowserUserControl
    {
        public ComputerBrowserUserControl()
        { InitializeComponent(); }

        /// <summary>
        /// When the selection changes, notify the view model of the selected node.
        /// </summary>
        public void OnSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (treeView.SelectedItem == null)
            { return; }

            // Items that are not ComputerSelectionNodeViewModel become null here and are ignored,
            // so only computer nodes reach the view model; a cleared selection has already
            // returned above.
            var selectedItem = treeView.SelectedItem as ComputerSelectionNodeViewModel;

            if (selectedItem == null)
            { return; }

            // Notify the view model, that we're changing the shown computers.
            var viewModel = (ComputerSelectionViewModel)DataContext;
            viewModel.OnNewSelection(selectedItem);
        }
    }
}
