/*
 * Code-behind for a child view that only loads its XAML-defined layout and holds no state or
 * logic.
 */
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for RecoverFilesChildView.xaml
    /// </summary>
    public partial class RecoverFilesChildView
    {
        #region Constructor
        public RecoverFilesChildView()
        {
            // Builds the XAML elements; named elements are null before this call.
            InitializeComponent();
        }
        #endregion
    }
}
