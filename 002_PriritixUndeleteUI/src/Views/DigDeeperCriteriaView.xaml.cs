/*
 * Runs a search-criteria dialog. Once loaded, it takes its view model from DataContext, wires the
 * OK and Cancel buttons, and marks itself closed when the host window closes. OK sets DoSearch
 * before closing; Cancel only closes. The shared _isClosed flag means Close is called at most
 * once, however the window ends.
 */
using System.Windows;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;
using System.Windows.Forms;

namespace Priritix.Undelete.UI.Views
{
	public partial class DigDeeperCriteriaView
	{
		private DigDeeperCriteriaViewModel _viewModel;
		private bool _isClosed;

		public DigDeeperCriteriaView()
		{
			InitializeComponent();

			Loaded += (sender, args) => 
			{
				OnLoaded();
			};
		}

		private void OnLoaded()
		{
			_viewModel = (DigDeeperCriteriaViewModel) DataContext;

			okButton.Click += (sender, args) =>
			{
				OKButtonOnClick();
			};
			cancelButton.Click += (sender, args) => CloseWindow();

			ViewHelper.GetWindow(this).Closed += (sender, args) =>
			{
				_isClosed = true;
			};
		}

		private void CloseWindow() 
		{
			if (_isClosed)
			{
				return;
			}

			// The flag is set before Close, so a second click arriving during closing returns
			// early.
			_isClosed = true;
			Close();
		}

		private void OKButtonOnClick()
		{
			// Cancel never touches DoSearch, so it stays true only when the dialog was ended with
			// OK.
			_viewModel.DoSearch = true;
            CloseWindow();
		}

		/// <summary>
		/// Drags the non border area of window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void DragOnMouseDown(object sender, MouseButtonEventArgs e)
		{
            // Drags with the primary button: the left one normally, the right one when the mouse
            // buttons are swapped in system settings.
            if (e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped
                    || e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped)
            {
                DragMove();
            }
		}
	}
}
