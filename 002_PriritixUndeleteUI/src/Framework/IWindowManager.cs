/*
 * Opens a view model as a WPF window, visible by default, or as a dialog returning a bool, and
 * closes it.
 */
using System.Windows;

namespace Priritix.Undelete.UI.Framework
{
    public interface IWindowManager
    {
        Window ShowWindow(object viewModel, bool visible = true);
        bool ShowDialog(object viewModel);
        void CloseWindow(object viewModel);
    }
}
