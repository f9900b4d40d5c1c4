using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
			// Loaded can fire more than once. Without this guard the handlers would be added again
			// and each restore click would run twice.
			if (_isLoaded)
			{
				return;
			}
			_isLoaded = true;
			_viewModel = (DigDeeperResultsViewModel)DataContext;
			_viewModel.UpdateDeletedFilesSelection += ViewModelOnUpdateDeletedFilesSelection;
			deletedFilesListView.SelectionChanged += DeletedFilesListViewOnSelectionChanged;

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

		private void DeletedFilesListViewOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			// Hands the view model a new list on every selection change.
			var viewModels = new List<DeletedFileViewModel>();
			foreach (var obj in deletedFilesListView.SelectedItems)
			{
				viewModels.Add((DeletedFileViewModel) obj);
			}

			_viewModel.SelectedDeletedFiles = viewModels;
		}

		private void ViewModelOnUpdateDeletedFilesSelection()
		{
			// SelectedItems cannot be edited in Single mode.
			if (deletedFilesListView.SelectionMode != SelectionMode.Single)
			{
				// Without unsubscribing, Clear would raise SelectionChanged and replace
				// SelectedDeletedFiles with an empty list before the loop copies it.
				deletedFilesListView.SelectionChanged -= DeletedFilesListViewOnSelectionChanged;
				deletedFilesListView.SelectedItems.Clear();
				foreach (var viewModel in _viewModel.SelectedDeletedFiles)
				{
					deletedFilesListView.SelectedItems.Add(viewModel);
				}
				deletedFilesListView.SelectionChanged += DeletedFilesListViewOnSelectionChanged;
			}
		}

		private void HandleListviewPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Swallows keys while a search runs so the list cannot be navigated or changed.
			if (_viewModel.IsProcessingSearch)
			{
				e.Handled = true;
			}
		}
	}
}
