using System.Windows;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
	/// <summary>
	/// Interaction logic for GlobalSettingsView.xaml
	/// </summary>
	public partial class GlobalSettingsView
	{
		GlobalSettingsViewModel _viewModel;

		public GlobalSettingsView()
		{
			InitializeComponent();
			((Converters.TabItemConverter)Resources["tabItemConverter"]).Tab = tabControl;
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			_viewModel = (GlobalSettingsViewModel) DataContext;
		}
	}
}
