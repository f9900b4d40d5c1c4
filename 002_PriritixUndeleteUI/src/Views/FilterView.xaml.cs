/*
 * Code-behind for a filter dialog that takes its FilterViewModel from DataContext once loaded,
 * then sets the time-frame and application combo boxes from the view model's enum values by index.
 * Each combo box's selection handler writes back into the view model, turning an empty selection
 * into index 0. OK sets ShouldDoSearch and closes; _isClosed, set by either CloseWindow or the
 * Closed event, keeps Close from running twice.
 */
using System.Windows;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for FilterView.xaml
	/// </summary>
	public partial class FilterView
	{
		private FilterViewModel _viewModel;

		private bool _isClosed;

		public FilterView()
		{
			InitializeComponent();
			Loaded += (sender, args) => OnLoaded();
		}

		private void OnLoaded()
		{
			_viewModel = (FilterViewModel) DataContext;
			OkButton.Click += (sender, args) => OkButtonOnClick();
			TimeFrameComboBox.SelectionChanged += TimeFrameComboBoxSelectionChanged;
			// The handler is attached first, so if this changes the index it fires and writes the
			// same value back.
			TimeFrameComboBox.SelectedIndex = (int) _viewModel.SelectedTimeFilter;

			SearchLocationComboBox.SelectionChanged += SearchLocationComboBoxSelectionChanged;
			// As for the time frame: the item order is that of ApplicationSelection.
			ApplicationComboBox.SelectionChanged += ApplicationComboBoxSelectionChanged;
			ApplicationComboBox.SelectedIndex = (int) _viewModel.SelectedApplication;

			Closed += (sender, args) => _isClosed = true;
		}

		private void FileNameFilterTextBoxOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			if (FileNameFilterTextBox.IsEnabled) return;
			searchWithParameters.IsChecked = true;
			FileNameFilterTextBox.Focus();
		}

		private void SearchLocationComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var index = SearchLocationComboBox.SelectedIndex;
			// SelectedIndex is -1 with nothing selected; storing 0 keeps the view model on the
			// first item.
			if (index < 0) index = 0;
			_viewModel.SelectedSearchLocationIndex = index;
			e.Handled = true;
		}

		private void ApplicationComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var index = ApplicationComboBox.SelectedIndex;
			if (index < 0) index = 0;
			_viewModel.SelectedApplication = (ApplicationSelection) index;
			e.Handled = true;
		}

		private void TimeFrameComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var index = TimeFrameComboBox.SelectedIndex;
			if (index < 0) index = 0;
			_viewModel.SelectedTimeFilter = (TimeFilterValue) index;
			e.Handled = true;
		}

		private void CloseWindow()
		{
			if (_isClosed) return;
			_isClosed = true;
			Close();
		}

		private void OkButtonOnClick()
		{
			_viewModel.ShouldDoSearch = true;
			CloseWindow();
		}

		private void DragOnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Drags only with the primary button: when the buttons are swapped, the right button
			// drags and the left does not.
			if ((e.LeftButton == MouseButtonState.Pressed && !System.Windows.Forms.SystemInformation.MouseButtonsSwapped) ||
				(e.RightButton == MouseButtonState.Pressed && System.Windows.Forms.SystemInformation.MouseButtonsSwapped))
				DragMove();
		}
	}
}
