/*
 * Hands the tab control to the tab item converter resource and sends the wipe button to the drive
 * view model.
 */
using Priritix.Undelete.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for DriveSettingsView.xaml
	/// </summary>
	public partial class DriveSettingsView
	{
		public DriveSettingsView()
		{
			InitializeComponent();

			((Converters.TabItemConverter)this.Resources["tabItemConverter"]).Tab = this.tabControl;

			this.wipeFreeSpace.Click += (s, args) =>
			{
				this.WipeFreeSpaceClicked();
			};
		}

		private void WipeFreeSpaceClicked()
		{
			// The view model is read from the layout grid when the button is clicked, so it is
			// whatever that grid holds at that moment.
			DriveViewModel viewModel = (DriveViewModel)this.layoutGrid.DataContext;
			viewModel.WipeFreeSpace();
		}
		
	}
}
