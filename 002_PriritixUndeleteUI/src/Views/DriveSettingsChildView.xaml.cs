using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{

    /// <summary>
    /// Interaction logic for DriveSettingsChildView.xaml
    /// </summary>
    public partial class DriveSettingsChildView : UserControl
    {
        private DriveViewModel _viewModel;

        public DriveSettingsChildView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            // Attached once here, not on every load; it calls the view model of the last load.
            cancelWipeFreeSpace.Click += (o, args) => _viewModel.CancelWipeFreeSpace();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The view model comes from layoutRoot's DataContext, not the control's, and must be a
            // DriveViewModel.
            _viewModel = (DriveViewModel)layoutRoot.DataContext;
        }
    }
}
