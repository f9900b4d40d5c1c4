using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Used to trigger view-model bind oepration from Xaml
    /// </summary>
    public static class View
    {
        /// <summary>
        /// Allows us to set the model on a UIElement
        /// </summary>
        /// <param name="d">UIElement to register the view model on</param>
        /// <param name="value">The view model to register</param>
        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Allows us to get the view model for a UIElement
        /// </summary>
        /// <param name="d">UIElement to retrieve the view model registration for</param>
        /// <returns>The view model for that particular UIElement</returns>
        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        /// <summary>
        /// Attached property set from XAML. Setting it finds a view for the model, binds the two,
        /// and shows that view.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View),
                new PropertyMetadata(ModelChanged));

        /// <summary>
        /// dependency propety callback that fires when View.Model property is set
        /// </summary>
        public static void ModelChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Clearing the model, or setting the same instance again, does nothing and keeps the
            // current content.
            if (args.NewValue == null || args.NewValue == args.OldValue)
                return;

            // The view is located, bound to the model, then set as content. The sender must be a
            // ContentControl, or the cast throws.
            var view = ViewLocator.Locate(args.NewValue);

            ViewModelBinder.Bind(args.NewValue, view);

            ((ContentControl) sender).Content = view;
        }
    }
}
