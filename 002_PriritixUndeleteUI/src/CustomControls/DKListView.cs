using System.Windows.Controls;

namespace Priritix.Undelete.UI.CustomControls
{
    /// <summary>
    /// The list view of the file lists; views use its SelectedItems and SelectionChanged.
    /// </summary>
    public class DKListView : ListView
    {
    }
}
