/*
 * Window code-behind for emptying recovery bins: Escape and the minimize button minimize it rather
 * than close it, and activation restores it. When the view model reports that emptying has
 * finished, a visible window is brought to the front and a minimized one closes. The cancel/close
 * button first cancels any emptying still running, then closes.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for EmptyRecoveryBinView.xaml
    /// </summary>
    public partial class EmptyRecoveryBinView
    {
        private bool _isClosed;
        private bool _isLoaded;
        private EmptyRecoveryBinViewModel _viewModel;

        public EmptyRecoveryBinView()
        {
            InitializeComponent();
            Loaded += (sender, args) => OnLoaded();
            // Activate, including the call made when emptying completes, raises this and restores
            // a minimized window.
            Activated += (sender, args) => WindowState = System.Windows.WindowState.Normal;
            KeyDown += (sender, args) => { if (args.Key == Key.Escape) { MinimizeButtonOnClick(); } };
            CancelCloseButton.Click += (sender, args) => CancelCloseButtonOnClick();
            MinimizeButton.Click += (sender, args) => MinimizeButtonOnClick();
            Closed += (sender, args) => _isClosed = true;
        }

        private void OnLoaded()
        {
            // Loaded can fire more than once; the guard keeps the completion handler from being
            // subscribed repeatedly.
            if (_isLoaded) { return; }
            _isLoaded = true;

            _viewModel = (EmptyRecoveryBinViewModel)DataContext;
            _viewModel.EmptyingRecoveryBinsCompleted += OnEmptyingRecoveryBinsCompleted;
        }

        private void OnEmptyingRecoveryBinsCompleted()
        {
            // A window that is not minimized is brought forward to show the result; a minimized
            // one is closed instead.
            if(WindowState != System.Windows.WindowState.Minimized)
            { Activate(); }
            else
            { CloseWindow(); }
        }

        private void MinimizeButtonOnClick()
        { WindowState = System.Windows.WindowState.Minimized; }

        private void CancelCloseButtonOnClick()
        {
            if(_viewModel.IsEmptyingRecoveryBins)
            { _viewModel.CancelRecoveryBinsDeletion(); }
            CloseWindow();
        }

        private void CloseWindow()
        {
            // Closed also sets _isClosed, so this skips a window that has already closed some
            // other way.
            if (_isClosed) { return; }
            _isClosed = true;
            Close();
        }

        private void DragOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped)
            || (e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped))
            { DragMove(); }
        }
    }
}
