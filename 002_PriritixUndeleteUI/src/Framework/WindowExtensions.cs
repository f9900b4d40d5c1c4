using System;
using System.Windows;
using Priritix.Undelete.UI.Utils;
using PriritixUndelete = Priritix.Undelete.UI.Properties.Settings;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// The counterpart of WindowManager.SaveWindowState: puts a main window back where it was, and
    /// keeps it at least as large as AppConstants asks.
    /// </summary>
    public static class WindowExtensions
    {
        public static void RestoreWindowState(this Window window)
        {
            window.MinWidth = AppConstants.WINDOW_MIN_WIDTH;
            window.MinHeight = AppConstants.WINDOW_MIN_HEIGHT;

            var settings = PriritixUndelete.Default;
            // Nothing saved yet: the window keeps its own size and placement.
            if (settings.StartWidth > 0 && settings.StartHeight > 0)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.SizeToContent = SizeToContent.Manual;
                window.Left = settings.StartLeft;
                window.Top = settings.StartTop;
                window.Width = Math.Max(settings.StartWidth, window.MinWidth);
                window.Height = Math.Max(settings.StartHeight, window.MinHeight);
            }

            if (settings.IsMaximized)
                window.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Grows a loaded window to the minimum height, but never past the screen's work area.
        /// </summary>
        public static void AutoSizeForMinHeight(this Window window)
        {
            double minHeight = Math.Min(AppConstants.WINDOW_MIN_HEIGHT, SystemParameters.WorkArea.Height);
            window.MinHeight = minHeight;
            if (window.ActualHeight < minHeight)
                window.Height = minHeight;
        }
    }
}
