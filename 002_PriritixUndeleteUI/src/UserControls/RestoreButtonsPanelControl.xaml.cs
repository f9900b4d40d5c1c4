/*
 * A user control exposing one bindable bool that shows or hides the XAML element
 * RestoreToOriginalLocation through a property-changed callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Priritix.Undelete.UI.UserControls
{
    public partial class RestoreButtonsPanelControl : UserControl
    {
        /// <summary>
        /// Defaults to false, and the callback runs only when the value changes, so the element
        /// keeps its XAML visibility until the property is first set to a different value.
        /// </summary>
        public static readonly DependencyProperty IsRestoreToOriginalAvailableProperty =
            DependencyProperty.Register("IsRestoreToOriginalAvailable", typeof(bool), typeof(RestoreButtonsPanelControl), new PropertyMetadata(false, IsRestoreToOriginalAvailableChanged));

        private static void IsRestoreToOriginalAvailableChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            RestoreButtonsPanelControl rbpControl = (RestoreButtonsPanelControl)dependencyObject;

            if (rbpControl.IsRestoreToOriginalAvailable == true)
            {
                rbpControl.RestoreToOriginalLocation.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the element still reserves its layout space and
                // neighbouring content does not shift.
                rbpControl.RestoreToOriginalLocation.Visibility = Visibility.Hidden;
            }

        }

        public bool IsRestoreToOriginalAvailable
        {
            get { return (bool)GetValue(IsRestoreToOriginalAvailableProperty); }
            set { SetValue(IsRestoreToOriginalAvailableProperty, value); }
        }

        public RestoreButtonsPanelControl()
        {
            InitializeComponent();
        }


    }
}
