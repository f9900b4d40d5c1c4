/*
 * Code-behind for a dialog whose OK button asks its FindDirectoryViewModel, read from DataContext
 * on load, to restore files and then closes; Cancel and the Escape key only close. Activating the
 * window sets it back to the normal state, and _isClosed, set by CloseWindow or the Closed event,
 * keeps Close from running twice.
 */
using System.Windows;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for FindDirectoryView.xaml
	/// </summary>
	public partial class FindDirectoryView
	{
		private FindDirectoryViewModel _viewModel;

		private bool _isClosed;

		public FindDirectoryView()
		{
			InitializeComponent();
			Loaded += (sender, args) => OnLoaded();
			Activated += (sender, args) => WindowState = WindowState.Normal;
			KeyDown += (sender, args) =>
			               {
								   if (args.Key == Key.Escape) CancelButtonOnClick();
			               };
		}

		private void OnLoaded()
		{
			_viewModel = (FindDirectoryViewModel)DataContext;
			cancelButton.Click += (sender, args) => CancelButtonOnClick();
			okButton.Click += (sender, args) => OKButtonOnClick();
			Closed += (sender, args) => _isClosed = true;
		}

		private void CloseWindow()
		{
			if (_isClosed) return;
			_isClosed = true;
			Close();
		}

		private void CancelButtonOnClick()
		{
			CloseWindow();
		}

		private void OKButtonOnClick()
		{
			// Restore runs before closing, while the window is still open.
			_viewModel.DoRestoreFiles();
			CloseWindow();
		}

		private void DragOnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.LeftButton == MouseButtonState.Pressed && !System.Windows.Forms.SystemInformation.MouseButtonsSwapped) ||
				(e.RightButton == MouseButtonState.Pressed && System.Windows.Forms.SystemInformation.MouseButtonsSwapped))
				DragMove();
		}
	}
}
