namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// The About box: edition and versions.
    /// </summary>
    public partial class AboutUndeleteView
    {
        public AboutUndeleteView()
        {
            InitializeComponent();
        }
    }
}
