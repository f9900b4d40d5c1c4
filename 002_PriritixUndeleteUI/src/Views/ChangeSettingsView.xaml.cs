using System.Windows.Controls;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for ChangeSettingsView.xaml. Each drive and the common recovery bin show
    /// through DriveKeySettingsUserControl, whose button opens that drive's settings; the
    /// EmptyAllRecoveryBins button is joined to the view model by name.
    /// </summary>
    public partial class ChangeSettingsView : UserControl
    {
        public ChangeSettingsView()
        {
            InitializeComponent();
        }
    }
}
