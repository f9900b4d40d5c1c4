/*
 * Shows a per-drive settings button whose visibility follows the IsDetailMode dependency property:
 * when the property changes to true the button collapses, and when it changes to false the button
 * shows. On load the control takes its DriveViewModel from DataContext and the settings view model
 * from the container. The click handler then asks that parent view model to show settings for this
 * drive, so it relies on Loaded having run first.
 */
using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.ViewModels;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Contracts;

namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for DriveKeySettingsUserControl.xaml
    /// </summary>
    public partial class DriveKeySettingsUserControl : UserControl
    {
        private static void OnDetailModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (DriveKeySettingsUserControl)sender;
            control.DriveSettingsButton.Visibility = (bool)e.NewValue == true ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The default is false, and the callback runs only on a change of value, so the button
        /// keeps its XAML visibility until detail mode first changes.
        /// </summary>
        public static readonly DependencyProperty IsDetailModeProperty =
            DependencyProperty.Register("IsDetailMode", typeof(bool), typeof(DriveKeySettingsUserControl),
              new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnDetailModeChanged)));

        public bool IsDetailMode
        {
            get { return (bool)GetValue(IsDetailModeProperty); }
            set { SetValue(IsDetailModeProperty, value); }
        }

        private DriveViewModel _viewModel;
        private ChangeSettingsViewModel _parentViewModel;
 

        public DriveKeySettingsUserControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Both casts throw if DataContext is not a DriveViewModel or if the container's
            // IChangeSettings is not a ChangeSettingsViewModel.
            _viewModel = (DriveViewModel)DataContext;
            _parentViewModel = (ChangeSettingsViewModel)Container.Get<IChangeSettings>();
            _viewModel.GlobalSettingChanged += HandleGlobalSettingsChanged;
        }

        private void HandleGlobalSettingsChanged()
        {
        }

        private void DriveSettingsButtonOnClick(object sender, RoutedEventArgs e)
        {
            _parentViewModel.ShowDriveSettings(_viewModel);
        }
    }
}
