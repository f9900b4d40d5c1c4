using System.Windows;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for RecoverFilesView.xaml. Joins by hand what the binder cannot: the
	/// overloaded restore methods behind RestoreButtonsPanelControl, the folder menu events, whose
	/// handlers take the node, and the list's multiple selection.
	/// </summary>
	public partial class RecoverFilesView
	{
		private RecoverFilesViewModel _viewModel;
		private bool _isLoaded;

		public RecoverFilesView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// The view is cached and Loaded fires on every return to it; the handlers are added once.
			if (_isLoaded)
			{
				return;
			}
			_isLoaded = true;
			_viewModel = (RecoverFilesViewModel)DataContext;
			ViewHelper.JoinDeletedFilesSelection(deletedFilesListView, _viewModel);

			// The panel's IsEnabled is bound to CanRestore, so these clicks cannot happen while the
			// licence has expired.
			RestoreButtonsPanel.RestoreToOriginalLocation.Click += (s, args) => _viewModel.RestoreToOriginalLocation();
			RestoreButtonsPanel.RestoreSomewhereElse.Click += (s, args) => _viewModel.RestoreSomewhereElse();

			// Restoring a folder is a restore too: like the restore buttons, it is refused once the
			// licence has expired.
			var productData = (ProductData)Container.Get<IProductData>();
			directorySelection.RestoreFolder += folder => { if (!productData.HasExpired) _viewModel.RestoreFolder(folder); };
			directorySelection.RestoreFolderSomewhereElse += folder => { if (!productData.HasExpired) _viewModel.RestoreFolderSomewhereElse(folder); };
			directorySelection.DeleteFolder += _viewModel.DeleteFolder;
			directorySelection.ExcludeFolder += _viewModel.ExcludeFolder;
			directorySelection.DisconnectShare += _viewModel.DisconnectShare;
			directorySelection.ReconnectShare += _viewModel.ReconnectToNetworkShare;
		}
	}
}
