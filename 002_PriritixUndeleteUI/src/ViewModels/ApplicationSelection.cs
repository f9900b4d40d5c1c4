using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Valid fields to search on
    /// Value is the actual index in the combobox and is important
    /// </summary>
    public enum ApplicationSelection
    {
        None = 0,
        App1 = 1,
        App2 = 2,
        App3 = 3,
    }
}
