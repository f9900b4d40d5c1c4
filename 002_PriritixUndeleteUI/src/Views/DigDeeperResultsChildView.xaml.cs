namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for DigDeeperResultsChildView.xaml. Like every child view it is bound to
	/// its parent screen, DigDeeperResultsViewModel, whose DoCancelButton and DoDigDeeper the
	/// buttons run by name.
	/// </summary>
	public partial class DigDeeperResultsChildView
	{
		public DigDeeperResultsChildView()
		{
			InitializeComponent();
		}
	}
}
