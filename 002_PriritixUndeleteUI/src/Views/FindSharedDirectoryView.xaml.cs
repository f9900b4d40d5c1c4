/*
 * A borderless-style dialog that closes on OK, on Cancel or on Escape, and does nothing else on
 * either button. Its window can be dragged by the primary mouse button and returns to normal size
 * whenever it is activated.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for FindSharedDirectoryView.xaml.
    /// </summary>
    public partial class FindSharedDirectoryView : Window
    {
        /// <summary>
        /// Set by `CloseWindow` or by the `Closed` event, so that `Close` is not called again after
        /// the window has closed.
        /// </summary>
        private bool _isClosed;

        public FindSharedDirectoryView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                OnLoaded();
            };

            Activated += (sender, args) =>
            {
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

        /// <summary>
        /// The button and `Closed` handlers are attached only once the window has loaded.
        /// </summary>
        private void OnLoaded()
        {
            cancelButton.Click += (sender, args) =>
            {
                CancelButtonOnClick();
            };

            okButton.Click += (sender, args) =>
            {
                OKButtonOnClick();
            };

            Closed += (sender, args) =>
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

            _isClosed = true;

            Close();
        }

        private void CancelButtonOnClick()
        {
            CloseWindow();
        }

        private void OKButtonOnClick()
        {
            CloseWindow();
        }

        private void DragOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the primary button by checking whether Windows has the mouse buttons swapped.
            // If they are swapped, a right press starts the drag.
            if ((e.LeftButton == MouseButtonState.Pressed && !SystemInformation.MouseButtonsSwapped) ||
                (e.RightButton == MouseButtonState.Pressed && SystemInformation.MouseButtonsSwapped))
            {
                DragMove();
            }
        }
    }
}
