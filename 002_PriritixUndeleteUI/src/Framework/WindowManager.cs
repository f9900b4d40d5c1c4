/*
 * Opens, shows and closes WPF windows for view models. CreateWindow gets the view from
 * ViewLocator, wraps it in a Window if needed, sets the owner and binds the view model as
 * DataContext; CloseWindow later finds the window by that DataContext. Non-dialog windows also
 * restore their bounds and save them to settings on closing.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Priritix.Undelete.UI.Utils;
using PriritixUndelete = Priritix.Undelete.UI.Properties.Settings;

namespace Priritix.Undelete.UI.Framework
{
    [Export(typeof(IWindowManager))]
    public class WindowManager : IWindowManager
    {              
        /// <summary>
        /// Closes the first open window whose DataContext is the view model; if none matches,
        /// nothing happens.
        /// </summary>
        public void CloseWindow(object viewModel)
        {
            // The window that shows the view model has it as its DataContext (ViewModelBinder).
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == viewModel);
            if (window != null)
                window.Close();
        }       
        public Window ShowWindow(object rootModel, bool visible = true)
        {
            Window win = CreateWindow(rootModel, false);
            if (visible)
            win.Show();
            // The window is returned even when left hidden, so the caller can show it later.
            return win;
        }

        public bool ShowDialog(object viewModel)
        {
            var screen = viewModel as DkScreen;
            // A DkScreen is activated before its window is created and bound.
            if (screen != null)
                screen.Activate();

            var window = CreateWindow(viewModel, true);
            // ShowDialog returns a nullable result, and null is counted as true.
            return window.ShowDialog() ?? true;
        }

        protected Window CreateWindow(object rootModel, bool isDialog)
        {
            Window currentActive = Application.Current.MainWindow != null && Application.Current.MainWindow.Visibility == Visibility.Visible ? Application.Current.MainWindow : null ; // filter out stupid cases of main window behind dialog
            var view = ViewLocator.Locate(rootModel, isDialog);
            var window = EnsureWindow(rootModel, view, isDialog);
            // This replaces any owner EnsureWindow inferred, and sets none when the main window is
            // missing or not visible.
            window.Owner = currentActive;
            ViewModelBinder.Bind(rootModel, window);
            if (!isDialog)
            {
                window.RestoreWindowState();
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                // Min-height sizing waits for the Loaded event, and the window's bounds are saved
                // when it is closing.
                window.Loaded += (sender, args) => OnLoaded(sender, rootModel);
                window.Closing += (sender, args) => SaveWindowState(sender as Window);
            }
            return window;
        }

        protected Window EnsureWindow(object model, object view, bool isDialog)
        {
            // A view that is itself a Window is used as is; any other view becomes the content of
            // a new Window.
            var window = view as Window;

            if (window == null)
            {
                window = new Window
                             {
                                 Content = view
                             };

                // Only non-dialog windows size to their content; dialogs keep the default Window
                // size.
                if (!isDialog)
                    window.SizeToContent = SizeToContent.WidthAndHeight;

                var owner = InferOwnerOf(window);
                if (owner != null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = owner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            return window;
        }

        protected virtual Window InferOwnerOf(Window window)
        {
            // The owner is the first active window, else the main window, but never the window
            // itself.
            var active = Application.Current.Windows.OfType<Window>()
                .FirstOrDefault(x => x.IsActive);

            active = active ?? Application.Current.MainWindow;
            if (active != window)
                return active;

            return null;
        }

        private void SaveWindowState(Window win)
        {
            // When maximized, Left, Top, Width and Height describe the maximized window, so
            // RestoreBounds supplies the normal bounds to store instead.
            bool isMaximized = win.WindowState == WindowState.Maximized;
            // Every non-dialog window writes these same settings, so the last one closed sets
            // them.
            PriritixUndelete.Default.IsMaximized = isMaximized;

            PriritixUndelete.Default.StartLeft = isMaximized ? win.RestoreBounds.Left : win.Left;
            PriritixUndelete.Default.StartTop = isMaximized ? win.RestoreBounds.Top : win.Top;
            PriritixUndelete.Default.StartHeight = isMaximized ? win.RestoreBounds.Height : win.Height;
            PriritixUndelete.Default.StartWidth = isMaximized ? win.RestoreBounds.Width : win.Width;
        }

        private void OnLoaded(object sender, object viewModel)
        {
            var view = (Window) sender;
            view.AutoSizeForMinHeight();

        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            var view = (Window)sender;
        }

    }
}
