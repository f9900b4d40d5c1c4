using System.Windows;
using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;
using System.Windows.Forms;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for FileVersionsView.xaml
    /// </summary>
    public partial class FileVersionsView
    {
        #region Fields
        /// <summary>
        /// Set by CloseWindow and by the Closed event, so a window already closed by any route is
        /// never closed a second time.
        /// </summary>
        private bool _isClosed;
        private FileVersionsViewModel _viewModel;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public FileVersionsView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                OnLoaded();
            };

            Activated += (sender, args) =>
            {
                // Brings the window back from minimized or maximized to normal size each time it
                // is activated.
                WindowState = WindowState.Normal;
            };

            KeyDown += (sender, args) =>
            {
                if (args.Key == Key.Escape)
                {
                    CancelButtonOnClick();
                }
            };
        }
        #endregion

        #region Methods
        private void OnLoaded()
        {
            // Joined here, not by name: the binder re-reads Can<Method> only for a change of that
            // one property, and the view model reports its changes as all properties changed.
            _viewModel = (FileVersionsViewModel)DataContext;
            RestoreVersionButton.Click += (sender, args) => _viewModel.RestoreVersion();
            DeleteVersionButton.Click += (sender, args) => _viewModel.DeleteVersion();

            cancelButton.Click += (sender, args) =>
            {
                CancelButtonOnClick();
            };

            Closed += (sender, args) =>
            {
                _isClosed = true;
            };
        }

        private void CloseWindow() 
        {
            // Cancel and Escape can both arrive after the window has closed; this makes the later
            // ones do nothing.
            if (_isClosed)
            {
                return;
            }

            _isClosed = true;
            Close();
        }

        private void CancelButtonOnClick() 
        {
            CloseWindow();
        }

        /// <summary>
        /// Drags the non border area of window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragOnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Drags only with the primary button. When the system swaps mouse buttons, the primary
            // button is the right one.
            if (e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped
                    || e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped)
            {
                DragMove();
            }
        }
        #endregion
    }
}
