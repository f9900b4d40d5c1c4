/*
 * Code-behind for the network share dialog: it keeps the view model's Password in step with the
 * PasswordBox, and OK or Cancel close the window, with OK first setting DoConnect on the view
 * model.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;


namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for ConnectToNetworkShareView.xaml
    /// </summary>
    public partial class ConnectToNetworkShareView
    {
        private bool _isClosed;
        private ConnectToNetworkShareViewModel _viewModel;

        public ConnectToNetworkShareView()
        {
            InitializeComponent();
            Loaded += (sender, args) => OnLoaded();
        }

        /// <summary>
        /// DataContext is only read here, so the view model must be assigned before the view loads;
        /// the handlers are attached to the controls and host window found at this point.
        /// </summary>
        private void OnLoaded()
        {
            _viewModel = (ConnectToNetworkShareViewModel)DataContext;
            PasswordBox.PasswordChanged += PasswordBoxPasswordChanged;
            okButton.Click += (sender, args) => OKButtonOnClick();
            cancelButton.Click += (sender, args) => CloseWindow();
            ViewHelper.GetWindow(this).Closed += (sender, args) => _isClosed = true; 
        }

        private void PasswordBoxPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        { _viewModel.Password = PasswordBox.Password; }

        /// <summary>
        /// Guards against closing twice: both this method and the window's own Closed event set
        /// _isClosed.
        /// </summary>
        private void CloseWindow()
        {
            if (_isClosed) { return; }
            _isClosed = true;
            Close();
        }

        private void OKButtonOnClick()
        {
            _viewModel.DoConnect = true;
            CloseWindow();
        }

        protected void DragOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped)
            || (e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped))
            { DragMove(); }
        }
    }
}
