using System.Windows.Input;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for RestoreOrDeleteConfirmationView.xaml. The caller reset ShouldProceed
	/// before showing the dialog; only Continue sets it.
	/// </summary>
	public partial class RestoreOrDeleteConfirmationView
	{
		public RestoreOrDeleteConfirmationView()
		{
			InitializeComponent();
			proceedButton.Click += (sender, args) =>
			{
				((RestoreOrDeleteConfirmationViewModel)DataContext).ShouldProceed = true;
				Close();
			};
			cancelButton.Click += (sender, args) => Close();
			// Escape acts like Cancel.
			KeyDown += (sender, args) =>
			{
				if (args.Key == Key.Escape) Close();
			};
		}
	}
}
