/*
 * Code-behind for a user control that only loads its XAML-defined content and holds no state or
 * logic of its own.
 */
namespace Priritix.Undelete.UI.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using Views;

    /// <summary>
    /// Interaction logic for FileDetailsUserControl.xaml
    /// </summary>
    public partial class FileDetailsUserControl : UserControl
    {
        public FileDetailsUserControl()
        {
            InitializeComponent();
        }
    }
}
