using System.Windows;

namespace Priritix.Undelete.UI.Views
{
    public static class ViewHelper
    {
        /// <summary>
        /// The window that hosts the element, or the element itself when it is a window.
        /// </summary>
        public static Window GetWindow(DependencyObject element)
        {
            return element as Window ?? Window.GetWindow(element);
        }
    }
}
