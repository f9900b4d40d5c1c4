/*
 * Code-behind for a results list. On first load, it links the list's selection to the view model
 * and sends both restore buttons to view model methods. Keys pressed in the list are swallowed
 * while a search is still running.
 */
using System.Windows;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for DigDeeperResultsView.xaml
	/// </summary>
	public partial class DigDeeperResultsView
	{
		private DigDeeperResultsViewModel _viewModel;
		private bool _isLoaded;

		public DigDeeperResultsView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Loaded can fire again when the view re-enters the visual tree, and this guard stops
			// handlers from being attached twice.
			if (_isLoaded)
			{
				return;
			}
			_isLoaded = true;
			_viewModel = (DigDeeperResultsViewModel)DataContext;
			ViewHelper.JoinDeletedFilesSelection(deletedFilesListView, _viewModel);

			RestoreButtonsPanel.RestoreToOriginalLocation.Click += (s, args) =>
			{
				_viewModel.RestoreToOriginalLocation();
			};

			RestoreButtonsPanel.RestoreSomewhereElse.Click += (s, args) =>
			{
				_viewModel.RestoreSomewhereElse();
			};

			deletedFilesListView.PreviewKeyDown += HandleListviewPreviewKeyDown;
		}

		private void HandleListviewPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_viewModel.IsProcessingSearch)
			{
				e.Handled = true;
			}
		}
	}
}
