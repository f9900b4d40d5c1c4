using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.DataInterface;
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
			((Converters.TabItemConverter)Resources["exclusionTypeConverter"]).Tab = exclusionTypeTabControl;
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			_viewModel = (GlobalSettingsViewModel) DataContext;
		}

		// Selection events can come before Loaded, so the handlers read the DataContext.
		private GlobalSettingsViewModel ViewModel
		{
			get { return (GlobalSettingsViewModel) DataContext; }
		}

		// The handlers below join the view-model methods that take an argument, and those of
		// FileExclusions, which the binder does not join by name.
		private void AddVersionExtensionsClick(object sender, RoutedEventArgs e)
		{
			ViewModel.AddVersionExtensions(unusedVersionExtensions.SelectedItems.Cast<string>().ToList());
		}

		private void RemoveVersionExtensionsClick(object sender, RoutedEventArgs e)
		{
			ViewModel.RemoveVersionExtensions(savedVersionExtensions.SelectedItems.Cast<string>().ToList());
		}

		private void ExclusionTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			ViewModel.FileExclusions.DirectorySelection.OnNewSelection(exclusionTree.SelectedItem as DirectorySelectionNodeViewModel);
		}

		private void AddFolderExclusionClick(object sender, RoutedEventArgs e)
		{
			// The selected path outlives the tree's nodes when the volumes reload, so a node must
			// be selected.
			var node = exclusionTree.SelectedItem as DirectorySelectionNodeViewModel;
			if (node != null)
				ViewModel.FileExclusions.AddExclusion(node);
		}

		private void AddExclusionPathClick(object sender, RoutedEventArgs e)
		{
			ViewModel.FileExclusions.AddFileExclusion(exclusionPathTextBox.Text, true);
		}

		private void AddExtensionExclusionClick(object sender, RoutedEventArgs e)
		{
			// File types are taken from SelectedExtensions; no node is needed.
			ViewModel.FileExclusions.AddExclusion(null);
		}

		private void MasterExtensionListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ViewModel.FileExclusions.SelectedExtensions = masterExtensionList.SelectedItems.Cast<ExcludeExtensionInfo>().ToList();
		}

		private void RemoveExtensionFromMasterListClick(object sender, RoutedEventArgs e)
		{
			ViewModel.FileExclusions.RemoveExtensionFromMasterList();
		}

		private void AddNewExtensionClick(object sender, RoutedEventArgs e)
		{
			ViewModel.FileExclusions.AddNewExtension();
		}

		private void ExclusionListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ViewModel.FileExclusions.SelectedExclusions = exclusionList.SelectedItems.Cast<string>().ToList();
		}

		private void RemoveExclusionClick(object sender, RoutedEventArgs e)
		{
			ViewModel.FileExclusions.RemoveExtensionFromExclusionList();
		}
	}
}
