/*
 * Dialog code-behind that copies the typed password into a ConnectAsViewModel and closes the
 * window, setting DoConnect first when Connect is clicked. Handlers are wired in OnLoaded, where
 * DataContext and the host window are available.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;


namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for ConnectAsView.xaml
    /// </summary>
    public partial class ConnectAsView
    {
        /// <summary>
        /// Becomes true once the window closes by any route, so CloseWindow never calls Close a
        /// second time.
        /// </summary>
        private bool _isClosed;
        private ConnectAsViewModel _viewModel;
        
        public ConnectAsView()
        {
            InitializeComponent();
            Loaded += (sender, args) => OnLoaded();
        }

        private void OnLoaded()
        {
            _viewModel = (ConnectAsViewModel)DataContext;
            PasswordBox.PasswordChanged += PasswordBoxPasswordChanged;
            connectButton.Click += (sender, args) => connectButtonOnClick();
            cancelButton.Click += (sender, args) => CloseWindow();
            ViewHelper.GetWindow(this).Closed += (sender, args) => _isClosed = true;
        }

        private void PasswordBoxPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        { _viewModel.Password = PasswordBox.Password; }

        private void CloseWindow()
        {
            if (_isClosed) { return; }
            _isClosed = true;
            Close();
        }
        
        private void connectButtonOnClick()
        {
            // Set before closing, so the flag is already true by the time the window closes.
            _viewModel.DoConnect = true;
            CloseWindow();
        }

        protected void DragOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the primary button starts a drag: left normally, right when the system has
            // swapped the mouse buttons.
            if ((e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped)
            || (e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped))
            { DragMove(); }
        }
    }
}
