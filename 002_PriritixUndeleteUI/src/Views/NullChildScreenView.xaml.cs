using System.Windows.Controls;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for NullChildScreenView.xaml
    /// </summary>
    public partial class NullChildScreenView : UserControl
    {
        /// <summary>
        /// An empty view whose XAML holds only a blank grid.
        /// </summary>
        public NullChildScreenView()
        {
            InitializeComponent();
        }
    }
}
