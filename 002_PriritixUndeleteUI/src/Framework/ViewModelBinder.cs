using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Joins a view to its view model: the view model becomes the DataContext, and each button or
    /// menu item named like a parameterless view-model method runs that method through a
    /// ReflectiveCommand, enabled by a bool Can&lt;Method&gt; property when there is one. The view of
    /// a child screen shows its parent screen, so it is joined to the parent. A window that wraps
    /// a view is joined through its content too.
    /// </summary>
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view)
        {
            var element = view as FrameworkElement;
            if (element == null)
                return;

            var childScreen = viewModel as ChildScreen;
            object model = childScreen != null ? childScreen.Parent : viewModel;

            BindCommands(model, element);
            var wrapper = element as Window;
            if (wrapper != null && wrapper.Content is FrameworkElement)
                BindCommands(model, (FrameworkElement)wrapper.Content);

            element.DataContext = model;
        }

        private static void BindCommands(object viewModel, FrameworkElement element)
        {
            var methods = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.GetParameters().Length == 0);
            foreach (var method in methods)
            {
                var control = element.FindName(method.Name);
                if (control == null)
                    continue;

                var canExecute = viewModel.GetType().GetProperty("Can" + method.Name, typeof(bool));
                ICommand command = new ReflectiveCommand(viewModel, method, canExecute);

                var button = control as ButtonBase;
                if (button != null)
                    button.Command = command;

                var menuItem = control as MenuItem;
                if (menuItem != null)
                    menuItem.Command = command;
            }
        }
    }
}
