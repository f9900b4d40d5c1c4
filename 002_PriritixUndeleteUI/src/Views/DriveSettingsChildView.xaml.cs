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
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The view model comes from layoutRoot's DataContext, not the control's, and must be a
            // DriveViewModel; the cancel handler is attached once the control has loaded.
            _viewModel = (DriveViewModel)layoutRoot.DataContext;
            cancelWipeFreeSpace.Click += (o, args) => _viewModel.CancelWipeFreeSpace();
        }
    }
}
