/*
 * Code-behind for a user control whose constructor only loads the XAML-defined layout and adds no
 * other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Priritix.Undelete.UI.UserControls
{
	/// <summary>
	/// Interaction logic for PrintChartControl.xaml
	/// </summary>
	public partial class PrintChartControl : UserControl
	{
		public PrintChartControl()
		{
			InitializeComponent();
		}
	}
}
