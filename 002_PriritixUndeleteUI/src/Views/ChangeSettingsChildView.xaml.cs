/*
 * Code-behind whose cancel button asks the ChangeSettingsViewModel in DataContext to cancel
 * recovery bin deletion.
 */
using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for ChangeSettingsChildView.xaml
    /// </summary>
    public partial class ChangeSettingsChildView : UserControl
    {
        private ChangeSettingsViewModel _viewModel;

        public ChangeSettingsChildView()
        {
            InitializeComponent();
            cancelEmptyRecoveryBins.Click += CancelEmptyRecoveryBinsOnClick;
        }

        private void CancelEmptyRecoveryBinsOnClick(object o, RoutedEventArgs args)
        {
            // Read on every click, so a replaced DataContext is used; anything but a
            // ChangeSettingsViewModel makes the cast throw.
            _viewModel = (ChangeSettingsViewModel)DataContext;
            _viewModel.CancelRecoveryBinsDeletion();
        }
    }
}
