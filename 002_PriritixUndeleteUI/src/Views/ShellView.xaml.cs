namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// The main window: menu, active screen, its child screen and the status line.
    /// </summary>
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
